/*
 * Renders items from a SharePoint list as a scrolling carousel of news tiles inside a web part.
 * Settings come from personalizable properties and from a pipe-separated Options string, which
 * CreateChildControls parses; that method also registers jQuery, the carousel plugin script and
 * the CSS. OnPreRender resolves a license key, opens the target web and list, filters items by
 * start/end dates and audience, and builds each tile's HTML into the lit field. It then adds
 * either Owl Carousel markup with an init script or markup merged into template files read from
 * disk. RenderContents writes the header, lit, footer, license text, dialog loader and generated
 * CSS. The three stages share instance fields, so they must run in the normal control lifecycle
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Hosting;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Configuration;
using Microsoft.SharePoint.Administration;

namespace AENewsCarouselWebpart
{
    /// <summary>
    /// Web part whose state is split between personalized properties, editable in the tool pane,
    /// and private fields. CreateChildControls fills those fields, OnPreRender reads them to build
    /// HTML into lit, and RenderContents writes lit out.
    /// </summary>
    public class AENewsCarousel : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// Site to read from: empty means the current context web, a value starting with "http"
        /// opens a separate SPSite, and anything else is opened as a sub-web of the current site.
        /// </summary>
        protected string _SiteName = "";
        [WebDisplayName("Site Name"), WebDescription("Enter the name of the site"), WebBrowsable(true), Personalizable]
        public string SiteName { get { return _SiteName; } set { _SiteName = value; } }

        /// <summary>
        /// List title looked up in web.Lists. "[filter]" takes the name from the field connection,
        /// and any other "[name]" reads the query string parameter of that name.
        /// </summary>
        protected string _ListName = "";
        [WebDisplayName("List Name"), WebDescription("Enter the name of the picture library or list"),
        WebBrowsable(true), Personalizable]
        public string ListName { get { return _ListName; } set { _ListName = value; } }

        /// <summary>
        /// Optional view, resolved with the same "[filter]" and "[name]" rules as ListName. When
        /// empty, every item of the list is read.
        /// </summary>
        protected string _ViewName = "";
        [WebDisplayName("View Name"), WebDescription("Enter the optional name of the View"),
        WebBrowsable(true), Personalizable]
        public string ViewName { get { return _ViewName; } set { _ViewName = value; } }

        /// <summary>
        /// Column used for the tile title. If the list lacks it, the title stays "???" and is
        /// hidden when this property is empty.
        /// </summary>
        protected string _TitleField = "";
        [WebDisplayName("Title Field Name"), WebDescription("Enter the name of the List column containing the title"),
        WebBrowsable(true), Personalizable]
        public string TitleField { get { return _TitleField; } set { _TitleField = value; } }

        /// <summary>
        /// Optional hyperlink column. If it is set but missing from the list, OnPreRender shows
        /// only an error message and builds no carousel.
        /// </summary>
        protected string _URLField = "";
        [WebDisplayName("Link URL Field Name"), WebDescription("optionally enter the name of the List column containing the URL"),
        WebBrowsable(true), Personalizable]
        public string URLField { get { return _URLField; } set { _URLField = value; } }

        protected string _PictureField = "";
        [WebDisplayName("Picture Column"), WebDescription("optionally enter the name of the List column containing the Picture"),
        WebBrowsable(true), Personalizable]
        public string PictureField { get { return _PictureField; } set { _PictureField = value; } }
    
        /// <summary>
        /// Body column. Its HTML is either kept whole or stripped and truncated, depending on More.
        /// </summary>
        protected string _TooltipField = "";
        [WebDisplayName("Body Field Name"), WebDescription("Enter the name of the List column containing the body text"),
        WebBrowsable(true), Personalizable]
        public string TooltipField { get { return _TooltipField; } set { _TooltipField = value; } }
    
        /// <summary>
        /// A positive value limits the body to that many space-separated words, 0 keeps the full
        /// HTML untouched, and a negative value keeps that many characters (for example -120 keeps
        /// 120).
        /// </summary>
        protected int _More = 30;
        [WebDisplayName("Max. nbr. of words displayed"), WebDescription("Limit the number of words displayed. Enter '0' to display the full text"),
        WebBrowsable(true), Personalizable]
        public int More { get { return _More; } set { _More = value; } }

        /// <summary>
        /// Columns shown at once. The carouFredSel template and the Owl responsive setting use it,
        /// and the Owl value is capped at the number of rendered items.
        /// </summary>
        protected int _NbrColumns = 3;
        [WebDisplayName("Number of Items displayed"), WebDescription("specify the number of items to be displayed"),
        WebBrowsable(true), Personalizable]
        public int NbrColumns { get { return _NbrColumns; } set { _NbrColumns = value; } }

        protected int _ItemsToScroll = 2;
        [WebDisplayName("Nbr. of Items to scroll"), WebDescription("specify the number of items to scroll"),
        WebBrowsable(true), Personalizable]
        public int ItemsToScroll { get { return _ItemsToScroll; } set { _ItemsToScroll = value; } }

        /// <summary>
        /// Seconds between automatic scrolls. It is multiplied by 1000 for the scripts, and 0 turns
        /// autoplay off.
        /// </summary>
        protected int _Speed = 0;
        [WebDisplayName("Item Rotation speed"), WebDescription("scroll transition in seconds (enter '0' for no scrolling)"),
        WebBrowsable(true), Personalizable]
        public int Speed { get { return _Speed; } set { _Speed = value; } }

        protected bool _ShowDate = false;
        [WebDisplayName("Display Publication Date"), WebDescription("show/hide the item's 'Created' date"),
        WebBrowsable(true), Personalizable]
        public bool ShowDate { get { return _ShowDate; } set { _ShowDate = value; } }

        protected bool _NewFlag = true;
        [WebDisplayName("Show 'New' icon for new posts"), WebDescription("display the 'New' icon flag in the post title for new annoucements"),
        WebBrowsable(true), Personalizable]
        public bool NewFlag { get { return _NewFlag; } set { _NewFlag = value; } }

        protected bool _ShowLikes = false;
        [WebDisplayName("Display Likes"), WebDescription("either display or suppress the Likes count"),
        WebBrowsable(true), Personalizable]
        public bool ShowLikes { get { return _ShowLikes; } set { _ShowLikes = value; } }

        protected bool _ShowButtons  = true;
        [WebDisplayName("Show Navigation Buttons"), WebDescription("display or hide the 'Previous' and 'Next' buttons"),
        WebBrowsable(true), Personalizable]
        public bool ShowButtons { get { return _ShowButtons; } set { _ShowButtons = value; } }

        /// <summary>
        /// Selects the carousel engine: true uses Owl Carousel with generated CSS, false uses
        /// carouFredSel with HTML and script templates read from disk.
        /// </summary>
        protected bool _Responsive = true;
        [WebDisplayName("Responsive Layout"), WebDescription("enable responsive layout"),
         WebBrowsable(true), Personalizable]
        public bool Responsive { get { return _Responsive; } set { _Responsive = value; } }

        protected bool _OpenNewWindow = false;
        [WebDisplayName("Open Links in new Window"), WebDescription("opens the links in a new browser window"),
        WebBrowsable(true), Personalizable]
        public bool OpenNewWindow { get { return _OpenNewWindow; } set { _OpenNewWindow = value; } }

        protected bool _AddNewItem = false;
        [WebDisplayName("Show 'Add New Item' Button"), WebDescription("display or hide the 'Add new List Item' link"),
        WebBrowsable(true), Personalizable]
        public bool AddNewItem { get { return _AddNewItem; } set { _AddNewItem = value; } }

        protected string _MenuCSS = "";
        [WebDisplayName("Webpart CSS Style"), WebDescription("Enter the optional CSS style for the menu"),
        WebBrowsable(true), Personalizable]
        public string MenuCSS { get { return _MenuCSS; } set { _MenuCSS = value; } }

        protected string _TitleCSS = "";
        [WebDisplayName("Title CSS Style"), WebDescription("Enter the optional CSS style for the item titles"),
        WebBrowsable(true), Personalizable]
        public string TitleCSS { get { return _TitleCSS; } set { _TitleCSS = value; } }

        protected string _MenuTextCSS = "";
        [WebDisplayName("Text CSS Style"), WebDescription("Enter the optional CSS style for the text"),
        WebBrowsable(true), Personalizable]
        public string MenuTextCSS { get { return _MenuTextCSS; } set { _MenuTextCSS = value; } }

        protected string _ItemBGColor = "";
        [WebDisplayName("Item Background Color"), WebDescription("Enter the optional tile background"),
        WebBrowsable(true), Personalizable]
        public string ItemBGColor { get { return _ItemBGColor; } set { _ItemBGColor = value; } }

        /// <summary>
        /// Tile width in pixels. It is used for the image width, the caption and text widths and
        /// the total carouFredSel container width.
        /// </summary>
        protected int _IconSize = 250;
        [WebDisplayName("Column Width"), WebDescription("Enter the column width in pixels"),
        WebBrowsable(true), Personalizable]
        public int IconSize { get { return _IconSize; } set { _IconSize = value; } }

        protected int _ItemHeight = 300;
        [WebDisplayName("Item Height"), WebDescription("Enter the overall item height in pixels"),
        WebBrowsable(true), Personalizable]
        public int ItemHeight { get { return _ItemHeight; } set { _ItemHeight = value; } }

        /// <summary>
        /// Image box height. 0 lets images keep their natural height in the carouFredSel layout,
        /// and the Owl CSS places it directly into the image wrapper height.
        /// </summary>
        protected int _IconHeight = 125;
        [WebDisplayName("Image Height"), WebDescription("Enter the optional image height in pixels. Enter'0' to use the original image height"),
        WebBrowsable(true), Personalizable]
        public int IconHeight { get { return _IconHeight; } set { _IconHeight = value; } }

        /// <summary>
        /// Pipe-separated name=value pairs parsed in CreateChildControls, for example
        /// "popup=0|more=Read on|newflag=7". Names are case-insensitive and unknown names are
        /// ignored.
        /// </summary>
        protected string _Options = "";
        [WebDisplayName("Options"), WebDescription("Enter any additional optional web part options as needed"),
        WebBrowsable(true), Personalizable]
        public string Options { get { return _Options; } set { _Options = value; } }

        /// <summary>
        /// Checked first when OnPreRender looks for a license key. The AENC and AEWB appSettings
        /// and a License.txt file are the fallbacks.
        /// </summary>
        protected string _LicenseKey = "";
        [WebDisplayName("License Key"), WebDescription("Enter your Product License Key"),
        WebBrowsable(true), Personalizable]
        public string LicenseKey { get { return _LicenseKey; } set { _LicenseKey = value; } }

        /// <summary>
        /// Hidden personalized value. OnPreRender stamps it with the current time once, when it is
        /// still unset and no AENC appSetting exists, and then counts the evaluation period from
        /// it.
        /// </summary>
        protected DateTime _InstallDate;
        [WebBrowsable(false), WebDisplayName("Install Date"), Personalizable]
        public DateTime InstallDate { get { return _InstallDate; } set { _InstallDate = value; } }

        /// <summary>
        /// Static, so every instance of the part in the process shares and overwrites it. It is
        /// only assigned during the license check.
        /// </summary>
        public static string licenseInfo = "";


        /// <summary>
        /// Turned on by the AETrace=1 query parameter or the trace=1 option. It adds extra entries
        /// to dmp and makes RenderContents print dmp as a yellow debug list.
        /// </summary>
        private bool trace = false;
        /// <summary>
        /// Main HTML buffer. OnPreRender appends the carousel, scripts or error text to it, and
        /// RenderContents writes it out.
        /// </summary>
        private string lit = "";
        /// <summary>
        /// Debug list items. Some entries are added even without trace, but the list is only
        /// written when trace is on.
        /// </summary>
        private string dmp = "";
        /// <summary>
        /// License status or evaluation notice. RenderContents writes it below the content whenever
        /// it is not empty.
        /// </summary>
        private string lic = "";
        private string cssStyle = "";
        private string buttonPosition = "";
        /// <summary>
        /// Replaces every "$" in the generated carousel scripts when it is not "$". It comes from
        /// the AE_jQueryToken appSetting or the jquerytoken option.
        /// </summary>
        private string jQueryToken = "$";
        private string htmlTemplate = "";
        /// <summary>
        /// Effective picture source: the PictureField property, the picturecolumn option,
        /// "embedded" (first img in the body), or "Page Image" for lists with base template 850
        /// when left empty.
        /// </summary>
        private string pictureColumn = "";
        /// <summary>
        /// Caption of the truncation link. OnPreRender wraps it in a span before the item loop.
        /// </summary>
        private string moreText = "(read more)";
        /// <summary>
        /// When true and the SharePoint version is 14 or higher, links open in SP.UI.ModalDialog
        /// instead of navigating.
        /// </summary>
        private bool openLinkInDialog = true;
        private bool isDisabled = false;
        /// <summary>
        /// When set, the plugin script is emitted inline in lit instead of being registered in the
        /// page head.
        /// </summary>
        private bool jQueryDeferredLoad = false;
        private bool clickPicture = true;
        private string imagePath = "/_layouts/images/AENewsCarouselWebpart/";
        private string dateFormat = "d";
        private string jQModuleUrl = "";
        private bool showBulletMenu = true;
        private string headerText = "";
        private string footerText = "";
        private string backgroundSize = "cover";
        private string newItemUrl = "";
        private string addNewItemCaption = "Add new item";
        private bool showTitle = true;
        private string popupTitle = "Details";
        private string audienceColumn = "Target Audiences";
        private string layoutsPath = "/_layouts/";
        private string popupTemplate = "";
        /// <summary>
        /// Farm major build version, read in CreateChildControls. It stays -1 if that method
        /// returned early because the part is disabled.
        /// </summary>
        private int SPVersion = -1;
        private string dateColumn = "Created";
        private bool owlResponsive = true;
        private string owlMaxWidth = "";
        /// <summary>
        /// A tile gets the New icon while its date column value plus this many days is on or after
        /// today.
        /// </summary>
        private int newFlagDays = 3;
        /// <summary>
        /// Per-instance CSS class built from the ClientID. The Owl CSS rules are scoped to it.
        /// </summary>
        private string wpClass = "";
        private string listUrl = "";
        private bool boxShadow = false;
        private bool openPicture = false;
        private bool titleLink = true;
        private string popupWidth = "";
        private string startsColumn = "Starts";
        private string endsColumn = "Ends";
        private string emptyText = "Currently no news";
        private string attachmentColumn = "Attachments";
        private bool owlCarousel = false;
        private bool showPager = false;
        private bool isListAuthor = false;
        /// <summary>
        /// Instance number modulo 100 from CreateChildControls. It seeds the Likes element ids.
        /// OnPreRender declares a local string with the same name for the carousel element id.
        /// </summary>
        private int wpInstance = 0;
        private bool autoWidth = false;
        /// <summary>
        /// Value received from a connected provider. It drives "[filter]" list and view names and
        /// audience filtering.
        /// </summary>
        private string myConnField = "";
        private bool dateLeadingBody = false;

        private IWebPartField myProvider;
        /// <summary>
        /// Static counters shared by all instances in the process. One is used for the Likes id
        /// base and the other for the carousel element id.
        /// </summary>
        private static int AENewsCarouselInstanceCounter = 0;
        private static int NewsCarouselInstanceCounter = 0;

        /// <summary>
        /// Callback given to the provider. Null and DBNull leave myConnField empty, and any other
        /// value is cast to string, so a non-string value throws.
        /// </summary>
        private void ReceiveField(object objField)
        {
            dmp += "<li>ReceiveField";
            if (objField != null && !(objField is DBNull))
            { 
                myConnField = (string)objField;
                dmp += ": Value=" + SPHttpUtility.HtmlEncode(myConnField) + "<br>";
            }
            
        }

        /// <summary>
        /// Consumer endpoint named "Field". It keeps the provider and immediately asks it for its
        /// value through ReceiveField.
        /// </summary>
        [ConnectionConsumer("Field")]
        public void SetConnectionInterface(System.Web.UI.WebControls.WebParts.IWebPartField provider)
        {
            myProvider = provider;
            dmp += "<li>SetConsumerFieldConnection";
            provider.GetFieldValue(new FieldCallback(this.ReceiveField));
        }

        /// <summary>
        /// Returns a collection holding one MyEditor part, with an ID derived from this part's ID
        /// so it is unique per web part.
        /// </summary>
        public override System.Web.UI.WebControls.WebParts.EditorPartCollection CreateEditorParts()
        {
            ArrayList editorParts = new ArrayList();
            MyEditor ep = new MyEditor();
            ep.ID = this.ID + "_editorPart";
            editorParts.Add(ep);
            return new EditorPartCollection(editorParts);
        }

        /// <summary>
        /// Parses Options and registers scripts and styles. The private fields it sets are read
        /// later by OnPreRender and RenderContents.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The part renders nothing when the page has AEdisabled=1 or the web part title ends
            // with "/disabled". OnPreRender and RenderContents check isDisabled too.
            isDisabled = (this.Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled"));
            if (isDisabled) return;

            dmp += "<li><b>CreateChildControls</b>";

            trace = HttpContext.Current.Request.QueryString["AETrace"] == "1";

            // Example: the fourth part created in this process gets 4, and the 104th gets 4 again,
            // because of the modulo.
            AENewsCarouselInstanceCounter++;
            wpInstance = AENewsCarouselInstanceCounter % 100;
            SPVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Major;

            // Builds 15 and later serve layout files under the /_layouts/15/ virtual path, so both
            // the image path and the layouts path switch.
            if (SPVersion >= 15)
            {
                imagePath = "/_layouts/15/images/AENewsCarouselWebpart/";
                layoutsPath = "/_layouts/15/";
            }

            // The appSetting is only a default; the jquery option overrides it, and the value
            // "none" suppresses jQuery registration.
            string jQueryUrl = System.Configuration.ConfigurationSettings.AppSettings["AE_jQueryUrl"];

            jQueryToken = System.Configuration.ConfigurationSettings.AppSettings["AE_jQueryToken"];
            if (string.IsNullOrEmpty(jQueryToken)) jQueryToken = "$";

            // Used for the carouFredSel layout only. The Owl layout registers its own two
            // stylesheets instead.
            string cssFile = imagePath + "AENewsCarousel.css";
            bool isHttps = true;
            string jQueryVersion = "1.10.2";

            pictureColumn = _PictureField;

            // Each entry splits at its first "=", so "css=a=b" gives name "css" and value "a=b".
            // An entry without "=" (or starting with it) is taken whole as the name with an empty
            // value.
            string[] ops = _Options.Split('|');
            foreach (string op in ops) {
                string opn = op;
                string opv = "";
                int iof = opn.IndexOf("=");
                if (iof > 0)
                {
                    opv = opn.Substring(iof + 1);
                    opn = opn.Substring(0, iof);
                }
                
                switch (opn.ToLower())
                {
                    case "buttonposition":
                        buttonPosition = opv; 
                        break; 
                    case "jquery":
                        jQueryUrl = opv;
                        break;
                    case "jquerytoken":
                        jQueryToken = opv;
                        break;
                    case "jqueryload":
                        jQueryDeferredLoad = (opv == "1");
                        break;
                    case "jqueryversion":
                        jQueryVersion = opv;
                        break;
                    case "template":
                        htmlTemplate = opv;
                        break;
                    case "picturecolumn":
                        pictureColumn = opv;
                        break;
                    case "https":
                        // Only matters when no jQuery URL is configured. It picks the https or
                        // http form of the CDN address below.
                        isHttps = (opv == "1");
                        break;
                    case "more":
                        moreText = opv;
                        break;
                    case "popup":
                        openLinkInDialog = (opv == "1");
                        break;
                    case "boxshadow":
                        boxShadow = (opv == "1");
                        break;
                    case "openpicture":
                        openPicture = (opv == "1");
                        break;
                    case "clickpicture":
                        clickPicture = (opv == "1");
                        break;
                    case "bullets":
                        showBulletMenu = (opv == "1");
                        break;
                    case "pager":
                        showPager = (opv == "1");
                        break;
                    case "trace":
                        trace = (opv == "1");
                        break;
                    case "cssfile":
                        cssFile = opv; 
                        break;
                    case "css":
                        cssStyle = opv; 
                        break;
                    case "dateformat":
                        dateFormat = opv;
                        break;
                    case "header":
                        headerText = opv;
                        break;
                    case "footer":
                        footerText = opv;
                        break;
                    case "imagesize":
                        backgroundSize = opv;
                        break;
                    case "addnew":
                        addNewItemCaption = opv;
                        break;
                    case "showtitle":
                        showTitle = (opv == "1");
                        break;
                    case "popuptitle":
                        popupTitle = opv;
                        break;
                    case "popuptemplate":
                        popupTemplate = opv;
                        break;
                    case "audiencecolumn":
                        audienceColumn = opv;
                        break;
                    case "datecolumn":
                        dateColumn = opv;
                        break;
                    case "responsive":
                        owlResponsive = (opv == "1");
                        break;
                    case "autowidth":
                        autoWidth = (opv == "1");
                        break;
                    case "maxwidth":
                        owlMaxWidth = opv;
                        break;
                    case "newflag":
                        // Parsed with int.Parse, so a non-numeric value throws out of
                        // CreateChildControls.
                        newFlagDays = int.Parse(opv);
                        break;
                    case "dateposition":
                        dateLeadingBody = (opv == "1");
                        break;
                    case "link":
                        titleLink = (opv == "1");
                        break;
                    case "popupwidth":
                        // Kept as a ready-made fragment that is appended directly inside the
                        // showModalDialog option object, for example ",width:'600'".
                        popupWidth = ",width:'" + opv + "'";
                        break;
                    case "attachments":
                        attachmentColumn = opv;
                        break;
                    case "empty":
                        emptyText = opv;
                        break;

                }

                // Every entry is recorded, even unknown names, which helps spot misspelled options
                // in the trace output.
                dmp += "<li>Option " + opn + "=" + opv;
            }

            if (trace) dmp += "<li>SP Version=" + SPVersion;
            if (trace) dmp += "<li>WP ID=" + this.ClientID;

            // Example: ClientID "ctl00_m_g_1a2b" gives class "AENCctl00mg1a2b", which is also set
            // as the part's CssClass.
            wpClass = "AENC" + this.ClientID.Replace("_", "");
            this.CssClass = wpClass;


            bool jQueryIncludeFromExternal = true;
            // A configured URL is used as given. Without one, the CDN address is built from the
            // jqueryversion option, 1.10.2 by default.
            if (!string.IsNullOrEmpty(jQueryUrl))
            {
                if (jQueryUrl == "none") jQueryIncludeFromExternal = false;
                if (trace) dmp += "<li>jQuery Url=" + jQueryUrl;
            }
            else
                if (isHttps)
                    jQueryUrl = "https://ajax.aspnetcdn.com/ajax/jQuery/jquery-" + jQueryVersion + ".js";
                else
                    jQueryUrl = "http://ajax.aspnetcdn.com/ajax/jQuery/jquery-" + jQueryVersion + ".js";

            // Registered with the URL as key, so a second registration from this class with the
            // same URL is ignored by ClientScriptManager.
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered(jQueryUrl))
                if (jQueryIncludeFromExternal)
                {
                    string script = string.Format("<script language='javascript' src='{0}'></script>", jQueryUrl);
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), jQueryUrl, script);
                }

            // The Responsive property alone chooses the engine. The responsive option only
            // controls Owl's breakpoint settings.
            owlCarousel = _Responsive;
            if (trace) dmp += "<li>OWL=" + owlCarousel;

            if (owlCarousel) jQModuleUrl = imagePath + "owl.carousel.min.js";
            else jQModuleUrl = imagePath + "jquery.carouFredSel.js";

            // With jqueryload=1 the plugin script is not registered here; OnPreRender puts it
            // inline in lit just before the tiles.
            if (!jQueryDeferredLoad && !this.Page.ClientScript.IsClientScriptBlockRegistered(jQModuleUrl))
            {
                string script = string.Format("<script language='javascript' src='{0}'></script>", jQModuleUrl);
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), jQModuleUrl, script);
            }

            if (owlCarousel)
            {
                Microsoft.SharePoint.WebControls.CssRegistration.Register(imagePath + "owl.carousel.min.css");
                Microsoft.SharePoint.WebControls.CssRegistration.Register(imagePath + "owl.theme.default.min.css");
            }
            else
                Microsoft.SharePoint.WebControls.CssRegistration.Register(cssFile);

            // The Likes helper script is only loaded on version 15 and later, where the LikesCount
            // column and reputation.js are used.
            if (SPVersion >= 15 && _ShowLikes)
            {
                string rateUrl = "/_layouts/15/images/AENewsCarouselWebpart/AELikes.js";
                if (!this.Page.ClientScript.IsClientScriptBlockRegistered(rateUrl))
                {
                    string script = string.Format("<script language='javascript' src='{0}'></script>", rateUrl);
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), rateUrl, script);
                }
            }


        }

        /// <summary>
        /// Checks the license, reads the list and builds all tile HTML and scripts into lit. It
        /// returns early without list output when disabled, unlicensed, unconnected for "[filter]",
        /// or when the view or URL column is missing.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (isDisabled) return;

            if (trace) dmp += "<li><b>PreRender</b>";
            // Example: the seventh PreRender in the process gives id "AENewsCarousel7". The modulo
            // 99 wraps the counter, so the id is unique only among parts rendered close together.
            NewsCarouselInstanceCounter++;
            string wpInstance = "AENewsCarousel" + NewsCarouselInstanceCounter % 99;
            if (trace) dmp += "<li>Instance=" + wpInstance;


            WebPartManager wpManager = System.Web.UI.WebControls.WebParts.WebPartManager.GetCurrentWebPartManager(this.Page);
            bool inSharepointEnv = (wpManager != null);

            // The max-width rule is only added for Owl carousels on pages with a WebPartManager.
            if (inSharepointEnv && owlCarousel)
            {

                bool inFormEditMode = false;

                if (Microsoft.SharePoint.SPContext.Current.FormContext.FormMode == SPControlMode.Edit) inFormEditMode = true; // forms edit mode

                // In form edit mode or web part edit/design mode, the carousel width is capped at
                // 999px.
                if (inFormEditMode || wpManager.DisplayMode == System.Web.UI.WebControls.WebParts.WebPartManager.EditDisplayMode || wpManager.DisplayMode == System.Web.UI.WebControls.WebParts.WebPartManager.DesignDisplayMode)
                    cssStyle += " .owl-carousel {max-width:999px} ";

                if (trace)
                {
                    bool boWPManagerEdit = false;
                    bool boWPManagerDesign = false;
                    if (wpManager.DisplayMode == System.Web.UI.WebControls.WebParts.WebPartManager.EditDisplayMode) boWPManagerEdit = true;
                    if (wpManager.DisplayMode == System.Web.UI.WebControls.WebParts.WebPartManager.DesignDisplayMode) boWPManagerDesign = true;
                    dmp += "<li>wpManager=" + boWPManagerEdit + "|" + boWPManagerDesign + "|" + inFormEditMode;

                }
            }

            int SPBuild = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Build;
            if (trace) dmp += "<li>Build=" + SPBuild;

            // Physical layouts folder. The hive segment \14 is rewritten for versions 15 and 16,
            // and the parent of this folder is used to find License.txt and the template files.
            string rootFolder = HttpContext.Current.Server.MapPath("~\\_layouts");
            if (SPVersion == 15) rootFolder = rootFolder.Replace("\\14", "\\15");
            if (SPVersion == 16) rootFolder = rootFolder.Replace("\\14", "\\16");

            string licenseKey = System.Configuration.ConfigurationSettings.AppSettings["AENC"];

            // Stamped only once, when no install date is stored yet and no AENC appSetting exists.
            // SetPersonalizationDirty asks the WebPartManager to save the new value, and failures
            // are shown in lit.
            if (_InstallDate == DateTime.MinValue && string.IsNullOrEmpty(licenseKey))
            {
                try
                {
                    _InstallDate = DateTime.Now;
                    if (inSharepointEnv) SetPersonalizationDirty();
                }
                catch (Exception err)
                {
                    lit += "Web Part Manager:" + err.Message;
                };
            }

            int evalCopy = 0;

            // Lookup order is the LicenseKey property, the AENC appSetting, the AEWB appSetting,
            // then the License.txt file. The first non-empty value wins.
            licenseKey = _LicenseKey;
            if (string.IsNullOrEmpty(licenseKey)) licenseKey = System.Configuration.ConfigurationSettings.AppSettings["AENC"];
            if (string.IsNullOrEmpty(licenseKey)) licenseKey = System.Configuration.ConfigurationSettings.AppSettings["AEWB"];

            // try read license key from file License.txt
            if (string.IsNullOrEmpty(licenseKey)) { 
                try
                {
                    // Takes the parent of the layouts folder and looks under
                    // Features\AENewsCarouselWebpart. A missing file is only noted in dmp and
                    // leads to the evaluation branch.
                    int iof = rootFolder.LastIndexOf("\\");
                    string licenseFile = rootFolder.Substring(0, iof) + "\\Features\\AENewsCarouselWebpart\\License.txt";
                    StreamReader lfile = new StreamReader(licenseFile);
                    licenseKey = lfile.ReadToEnd();
                    lfile.Close();
                }
                catch (Exception err1)
                {
                    dmp += "<li>License File Read Error:" + err1.Message;
                }
            }

            // Without any key, the part works for 30 days counted from InstallDate. After that
            // only the expiry notice and the evaluation banner are shown.
            if (string.IsNullOrEmpty(licenseKey))
            {
                TimeSpan sp = DateTime.Now - _InstallDate;
                if (sp.Days > 30)
                {
                    lic = "30 day Evaluation period has expired!";
                }
                else
                {
                    // A value of 4 is what later allows the list to be read. It stays 0 for every
                    // failed check.
                    evalCopy = 4;
                    licenseInfo = "30 day Evaluation period: " + (30 - sp.Days) + " days left";
                }
            }
            else
            {
                // The key is split on "-". The prefix and second part must match the accepted
                // values, parts three to six must be integers, and a missing part or non-numeric
                // text lands in the catch as "License Key Error".
                try
                {
                    licenseInfo = "";
                    lic = "Invalid License Key";
                    string[] pieces = licenseKey.Split('-');
                    // lic starts as "Invalid License Key" and is only cleared when the checksum
                    // and expiry checks below both pass.
                    if ((pieces[0] == "AENC" && (pieces[1] == "2" || pieces[1] == "3")) || pieces[0] == "AEWB")
                    {
                        int y1 = int.Parse(pieces[2]);
                        int y2 = int.Parse(pieces[3]);
                        int y3 = int.Parse(pieces[4]);

                        // SPBuild > 10000 = SP2019
                        if (SPVersion == 16 && SPBuild > 10000 && y2 < 28130 && y3 != 11) lic = "No valid SP 2019 License Key";
                        else
                            if (SPVersion == 16 && y2 < 27254 && y3 != 11) lic = "No valid SP 2016 License Key";
                        else
                        {
                            // Derived from the third and fourth characters of the prefix, each
                            // taken as its character code minus 64.
                            int y4 = (pieces[0][2] - 64) * 1000 + (pieces[0][3] - 64);

                            int ycs = (y1 + y2 + y3 + y4) % 999;  // original product
                            if (pieces[0] == "AEWB") ycs = (y1 + y2) % 99;  // original product

                            // The computed checksum must equal the sixth part of the key. For AEWB
                            // keys it uses only the first two numbers.
                            if (ycs == int.Parse(pieces[5]))
                            {
                                // The days elapsed since a fixed reference date are compared with
                                // the second number to decide whether the key has expired. When
                                // the third number is 11, the remaining days are shown as an
                                // evaluation notice.
                                DateTime bday = new DateTime(1951, 10, 17);
                                TimeSpan sp = DateTime.Now - bday;
                                int daysSinceBirth = sp.Days;
                                if (daysSinceBirth <= y2)
                                {
                                    lic = "";
                                    evalCopy = 4;
                                    if (y3 == 11) lic = "Evaluation copy:" + (y2 - daysSinceBirth) + " days left";
                                }
                                else
                                    lic = "Trial License has expired!";
                            }
                        }
                    }
                }
                catch { lic = "License Key Error"; }
            }


            // When unlicensed, the evaluation banner is appended to lic and the method stops
            // before any site or list is opened, so no tiles are rendered.
            if (evalCopy == 0)
            {
                lic = lic + "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5796'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2022 <a href='http://www.vendor.example'>EXAMPLE SOFTWARE LTD</a>)";
                return;

            }

            // These are only created here when SiteName is set. The finally block disposes them
            // under the same condition, so the context web is never disposed.
            SPSite site = null; 
            Boolean isExternalSite = false;
            SPWeb web = null;

            try
            {
                if (!string.IsNullOrEmpty(_SiteName))
                {
                    // An absolute URL opens its own SPSite, which must be disposed together with
                    // its web.
                    if (_SiteName.StartsWith("http"))
                    {
                        isExternalSite = true;
                        site = new SPSite(_SiteName);
                        web = site.OpenWeb();
                    }
                    else
                    {
                        // A relative name opens a sub-web of the current site collection. The
                        // context site is kept and only the opened web is disposed.
                        site = SPContext.Current.Site;
                        web = site.OpenWeb(_SiteName);
                    }
                }
                else
                {
                    web = SPContext.Current.Web;
                }

                string listName = _ListName;
                if (!string.IsNullOrEmpty(listName))
                {
                    try
                    {
                        if (trace) dmp += "<li>FieldConnection=" + SPHttpUtility.HtmlEncode(myConnField);
                        // "[filter]" needs a connected value. Without one the part silently
                        // renders nothing, apart from a trace note.
                        if (listName == "[filter]")
                        {
                            if (!string.IsNullOrEmpty(myConnField))
                                listName = myConnField;
                            else
                            {
                                if (trace) dmp += "Web Part not connected or no value transmitted.";
                                return;
                            }
                        }
                        else // try value from query string
                        if (listName.StartsWith("[") && listName.EndsWith("]"))
                        {
                            // Example: ListName "[cat]" with ?cat=News uses the list "News". A
                            // missing parameter gives null, and the lookup below then fails into
                            // the list-not-found message.
                            listName = HttpContext.Current.Request.QueryString[listName.Substring(1, (listName.Length - 2))];
                        }

                        if (trace) dmp += "<li>ListName=" + SPHttpUtility.HtmlEncode(listName);

                        // The indexer looks the list up by title and throws when it is absent. The
                        // outer catch reports that as "Site or List not found".
                        SPList list = web.Lists[listName];
                        // Stored for RenderContents, which substitutes it for {listurl} in the
                        // header text.
                        listUrl = list.DefaultViewUrl;

                        SPListItemCollection items = null;

                        if (!string.IsNullOrEmpty(_ViewName))
                        {
                            string viewName = _ViewName;
                            if (viewName == "[filter]")
                            {
                                if (!string.IsNullOrEmpty(myConnField))
                                    viewName = myConnField;
                                else
                                {
                                    if (trace) dmp += "Web Part not connected or no value transmitted.";
                                    return;
                                }
                            }
                            else // try value from query string
                            if (viewName.StartsWith("[") && viewName.EndsWith("]"))
                            {
                                viewName = HttpContext.Current.Request.QueryString[viewName.Substring(1, (viewName.Length - 2))];
                            }

                            try
                            {
                                if (trace) dmp += "<li>ViewName=" + SPHttpUtility.HtmlEncode(viewName);

                                SPView view = list.Views[viewName];
                                if (trace) dmp += "<br>RowLimit=" + view.RowLimit + "|ViewScope=" + view.Scope.ToString();
                                // Views scoped to FilesOnly or Recursive are queried directly. For
                                // other scopes only the view's CAML query and row limit are
                                // reused, through a new SPQuery.
                                if (view.Scope == SPViewScope.FilesOnly || view.Scope == SPViewScope.Recursive)
                                    items = list.GetItems(view);
                                else
                                {
                                    SPQuery qy = new SPQuery();
                                    qy.Query = view.Query;
                                    qy.RowLimit = view.RowLimit;
                                    items = list.GetItems(qy);
                                }
                                if (trace) dmp += "<br>Nbr. Items=" + items.Count;
                            }
                            catch
                            {
                                // An unknown view name or a failed query stops the method with a
                                // message instead of falling back to all items.
                                lit += "<br>Sharepoint View not found: " + SPHttpUtility.HtmlEncode(viewName);
                                return;
                            }
                        }
                        else items = list.Items;

                        if (trace)
                        {
                            foreach (SPField fd in list.Fields)
                            {
                                dmp += "<br>- " + fd.Title + "|" + fd.InternalName + "|" + fd.Type.ToString();
                            }
                        }

                        // Column presence is checked once per list, so the item loop can test
                        // these flags instead of looking up missing fields.
                        bool containsLikesCount = (list.Fields.ContainsField("LikesCount"));
                        bool containsAudienceColumn = list.Fields.ContainsField(audienceColumn);
                        if (trace) dmp += "<li>Audience (" + audienceColumn + ")=" + containsAudienceColumn;

                        bool containsStartsColumn = list.Fields.ContainsField(startsColumn);
                        bool containsEndsColumn = list.Fields.ContainsField(endsColumn);

                        int nbrItems = 0;
                        string lit2 = "";

                        if (jQueryDeferredLoad) 
                            lit += "<script language='javascript' src='" + jQModuleUrl + "'></script>";

                        // In the carouFredSel layout, MenuCSS becomes a rule for the carousel
                        // class. In the Owl layout it is added to each tile's inline style
                        // instead.
                        if (!string.IsNullOrEmpty(_MenuCSS) && !_Responsive) lit += "<style>.AENewsCarousel {" + _MenuCSS + "}</style>";

                        // Appended to display form links in the same window so the form can return
                        // to this page through the Source parameter.
                        string backUrl = "&Source=" + Uri.EscapeDataString(HttpContext.Current.Request.Url.PathAndQuery);

                        int listtype = (int)list.BaseTemplate;
                        if (trace) dmp += "<li>List Type=" + listtype;
                        // Lists with base template 850 default to the "Page Image" column for
                        // pictures when no picture column is configured.
                        if (listtype == 850 && string.IsNullOrEmpty(pictureColumn)) pictureColumn = "Page Image";

                        bool containsTitleField = list.Fields.ContainsField(_TitleField);
                        bool containsLinkField = list.Fields.ContainsField(_URLField);
                        // A configured but missing URL column replaces lit with only this message
                        // and stops before any tiles are built.
                        if (!string.IsNullOrEmpty(_URLField) && !containsLinkField) { 
                            lit2 = "<br>URL column not found:" + _URLField;
                            lit = lit2;
                            return;
                        }

                        bool containsAttachmentsColumn = list.Fields.ContainsField(attachmentColumn);

                        bool containsColor = list.Fields.ContainsField("Color");
                        bool containsOpenUrlInNewWindow = list.Fields.ContainsField("Open link in new window");

                        // Lists with base template 109 are treated as libraries: the file
                        // extension is trimmed from Name titles, and thumbnails are taken from the
                        // _w folder when no picture column is set.
                        bool isLib = listtype == 109;
                        // Read by RenderContents to decide whether the "Add new item" link is
                        // shown.
                        isListAuthor = list.DoesUserHavePermissions(SPBasePermissions.AddListItems);
                        string urlFieldName = _URLField;
                        // Item IDs are appended to this base later. With the popuptemplate option,
                        // the links go to the AEDetailView page with the list name and template in
                        // the query string instead of the display form.
                        string PageUrl = web.Url + "/" + list.Forms[PAGETYPE.PAGE_DISPLAYFORM].Url + "?ID=";
                        if (!string.IsNullOrEmpty(popupTemplate))
                            PageUrl = web.Url + layoutsPath + "AEDetailViewWebpart/AEDetailView.aspx?AEDVList=" + Uri.EscapeDataString(listName) + "&AEDVTemplate=" + popupTemplate + "&AEDVId=";
                        else if (listtype == 850 && string.IsNullOrEmpty(urlFieldName))
                            urlFieldName = "URL Path";
                        // Target of the "Add new item" link that RenderContents writes.
                        newItemUrl = web.Url + "/" + list.Forms[PAGETYPE.PAGE_NEWFORM].Url;


                        int iconWidth = _IconSize;
                        // Leaves room for the shadow box's padding. Example: IconSize 250 gives a
                        // 240px image.
                        if (boxShadow) iconWidth -= 10;

                        string jAll = "";
                        // Wrapped once here, before the loop, so every truncated body shares the
                        // same styled link caption.
                        moreText = "<span class=AENewsCarouselMore style='font-weight:normal'>" + moreText + "</span>";

                        // Example: field instance 3 gives ids 301, 302 and so on, one per item
                        // showing Likes, which keeps ids apart between parts while each has fewer
                        // than 100 such items.
                        int likeid = this.wpInstance * 100;
                        string webUrl = web.Url;
                        if (trace) dmp += "<li>Web URL=" + webUrl;

                        // Language id of the current web, for example "1033", used in the
                        // SharePoint 2010 path of the New icon image.
                        string locale = Microsoft.SharePoint.SPContext.Current.Web.Language.ToString();
                        if (trace) dmp += "<li>Default Locale=" + locale;

                        // Each item is built inside its own try. A failing item adds its message
                        // to lit2 and is not counted, and any text in lit2 later replaces the
                        // whole carousel with the error list.
                        foreach (SPListItem item in items)
                        {
                            try
                            {

                                if (trace) dmp += "<li><b>" + item.ID + "</b>: " + SPHttpUtility.HtmlEncode(item.Title);


                                // Items whose Starts value is still in the future are skipped.
                                if (containsStartsColumn && item[startsColumn] != null)
                                {
                                    DateTime dtStart = DateTime.Parse(item[startsColumn].ToString());
                                    if (trace) dmp += "<br>starts on " + dtStart.ToShortDateString() + " " + dtStart.ToShortTimeString();
                                    if (dtStart > System.DateTime.Now) continue;
                                }

                                // Items whose Ends value has already passed are skipped. Null
                                // values in either column leave the item visible.
                                if (containsEndsColumn && item[endsColumn] != null)
                                {
                                    DateTime dtEnd = DateTime.Parse(item[endsColumn].ToString());
                                    if (trace) dmp += "<br>ends on " + dtEnd.ToShortDateString() + " " + dtEnd.ToShortTimeString();
                                    if (dtEnd < System.DateTime.Now) continue;
                                }

                                bool displayIt = true;
                                // Audience filtering only applies when a connected value exists
                                // and the item has audiences. Example: item "Sales;HR;" becomes
                                // "Sales|HR", connected value "HR;IT" matches HR, so the item
                                // passes.
                                if (containsAudienceColumn && !string.IsNullOrEmpty(myConnField) && item[audienceColumn] != null)
                                {
                                    displayIt = false;
                                    string audience = item[audienceColumn].ToString();
                                    audience = audience.Trim(';');
                                    audience = audience.Replace(";", "|");
                                    if (trace) dmp += "<br>Audience=" + SPHttpUtility.HtmlEncode(audience);
                                    string[] audiences = audience.Split('|');
                                    string[] connFields = myConnField.Split(';');
                                    for (int i = 0; i < connFields.Length; i++)
                                    {
                                        for (int j = 0; j < audiences.Length; j++)
                                        {
                                            // Matching is exact and case-sensitive. The break only
                                            // leaves the inner loop, but one match is enough to
                                            // keep the item.
                                            if (audiences[j] == connFields[i]) 
                                            {
                                                if (trace) dmp += " ..pass";
                                                displayIt = true; 
                                                break; 
                                            }
                                        }
                                    }
                                    if (!displayIt) 
                                    {
                                        if (trace) dmp += " ..skip";
                                        continue;
                                    }
                                }


                                string iconUrl = "";
                                // "???" marks a missing title. It lets the URL description stand
                                // in for the title and hides the title when no title column is
                                // configured.
                                string title = "???";
                                string iconOver = "";
                                string popLink = "";
                                string pdfUrl = "";

                                if (containsTitleField && item[_TitleField] != null)
                                {
                                    title = item[_TitleField].ToString();
                                }
                                if (trace) dmp += "<br>Title=" + SPHttpUtility.HtmlEncode(title);
                                // Only for libraries titled by Name. Everything from the first dot
                                // on is cut, so "Plan.v2.docx" becomes "Plan".
                                if (isLib && title.Contains(".") && _TitleField == "Name")
                                {
                                    int iof = title.IndexOf(".");
                                    title = title.Substring(0, iof);
                                }

                                string url = "";
                                if (!string.IsNullOrEmpty(urlFieldName) && item[urlFieldName] != null)
                                {
                                    url = item[urlFieldName].ToString();
                                    if (trace) dmp += "<br>URL=" + SPHttpUtility.HtmlEncode(url);
                                    // Lookup-style values "12;#text" keep the part after ";#".
                                    // Hyperlink values "url, description" are split at the first
                                    // comma instead.
                                    int iof = url.IndexOf(";#");
                                    if (iof >= 0)
                                    {
                                        url = url.Substring(iof + 2);
                                    }
                                    else
                                    {
                                        iof = url.IndexOf(",");
                                        if (iof >= 0)
                                        {
                                            // The description after the comma becomes the title
                                            // only when no title was found. A title equal to the
                                            // URL itself is cleared.
                                            if (title == "???")
                                                title = url.Substring(iof + 1);
                                            url = url.Substring(0, iof);
                                            if (title.Trim() == url) title = "";
                                        }

                                    }

                                    string openUrl = "";
                                    // A yes/no column named "Open link in new window" decides per
                                    // item and takes precedence over the OpenNewWindow property.
                                    if (containsOpenUrlInNewWindow)
                                    {
                                        try
                                        {
                                            if (trace) dmp += "<li>New Window Column=";
                                            bool openInNewWindow = false;
                                            if (item["Open link in new window"] != null)
                                                openInNewWindow = (bool)item["Open link in new window"];
                                            if (trace) dmp += ";" + openInNewWindow;
                                            if (openInNewWindow) openUrl = " target=_blank";
                                        }
                                        catch (Exception errn) { dmp += "<li>'Open link in new window' column error:" + errn.Message; }
                                    }
                                    else if (_OpenNewWindow) openUrl = " target=_blank";

                                    // The link opening tag contains a "[style]" placeholder. The
                                    // title replaces it with its CSS, and the truncation link
                                    // removes it.
                                    if (SPVersion >= 14 && openLinkInDialog)
                                    {
                                        // The onclick stops event propagation so a click inside a
                                        // carousel tile only opens the dialog.
                                        popLink = "<a class=AENewsCarouselLink [style] href='#' onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + url + "', title:'" + popupTitle + "'" + popupWidth + "})}tdql1();if(event.stopPropagation){event.stopPropagation();}event.cancelBubble=true;\">";
                                    }
                                    else
                                    {
                                        popLink = "<a class=AENewsCarouselLink [style] href='" + url + "'" + openUrl + ">";
                                    }

                                }
                                else if (SPVersion >= 14 && openLinkInDialog)
                                {
                                    popLink = "<a class=AENewsCarouselLink [style] href='#' onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + PageUrl + item.ID + "', title:'" + popupTitle + "'" + popupWidth + "})}tdql1();if(event.stopPropagation){event.stopPropagation();}event.cancelBubble=true;\">";
                                }
                                else if (_OpenNewWindow) popLink = "<a class=AENewsCarouselLink [style] href='" + PageUrl + item.ID + "' target=_blank>";
                                else popLink = "<a class=AENewsCarouselLink [style] href='" + PageUrl + item.ID + backUrl + "'>";


                                string tool = "";
                                try
                                {
                                    if (!string.IsNullOrEmpty(TooltipField) && item[TooltipField] != null)
                                    {
                                        tool = item[TooltipField].ToString();

                                        bool moreLinkDone = false;

                                        // "embedded" takes the first img tag in the body and
                                        // extracts its src value, for example <img alt="x"
                                        // src="/pics/a.png"> gives "/pics/a.png". It assumes a
                                        // double quote follows "src=".
                                        if (pictureColumn == "embedded")
                                        {
                                            int iof = tool.ToLower().IndexOf("<img ");
                                            if (iof >= 0)
                                            {
                                                int iof2 = tool.IndexOf(">", iof + 1);
                                                if (iof2 > 0)
                                                {
                                                    iconOver = tool.Substring(iof, iof2 - iof);
                                                    iof = iconOver.IndexOf("src=");
                                                    if (iof > 0)
                                                    {
                                                        iof2 = iconOver.IndexOf("\"", iof + 5);
                                                        if (iof2 > 0) iconOver = iconOver.Substring(iof + 5, iof2 - iof - 5);
                                                    }
                                                }
                                            }

                                        }

                                        // With More at 0 the body is left as raw HTML. Otherwise
                                        // tags are stripped, while links, list items, paragraphs
                                        // and bold are kept as tokens.
                                        if (_More != 0)
                                        {
                                            bool haveAHRef = false;
                                            int iof = tool.IndexOf("<a ");
                                            // Each link is turned into marker text so the tag
                                            // stripping below keeps it. Example: <a href='u'>x</a>
                                            // becomes {{{href='u'|||x}}}, which is later rebuilt
                                            // as <a class=AENClink href='u'>x</a>.
                                            while (iof >= 0)
                                            {
                                                int iof2 = tool.IndexOf(">", iof + 1);
                                                if (iof2 > 0)
                                                {
                                                    // "<a " and "{{{" have the same length, so iof2
                                                    // still points at the tag's closing ">" after this
                                                    // swap.
                                                    tool = tool.Remove(iof, 3);
                                                    tool = tool.Insert(iof, "{{{");
                                                    tool = tool.Remove(iof2, 1);
                                                    tool = tool.Insert(iof2, "|||");
                                                    iof2 = tool.IndexOf("</a>", iof2 + 1);
                                                    if (iof2 > 0)
                                                    {
                                                        tool = tool.Remove(iof2, 4);
                                                        tool = tool.Insert(iof2, "}}}");
                                                    }
                                                    haveAHRef = true;
                                                    iof = tool.IndexOf("<a ");
                                                }
                                                else iof = -1;
                                            }

                                            tool = tool.Replace("<li>", "[li]");
                                            tool = tool.Replace("</li>", "[/li]");
                                            tool = tool.Replace("<p>", "[p]");
                                            tool = tool.Replace("</p>", "[/p]");
                                            tool = tool.Replace("<strong>", "[b]");
                                            tool = tool.Replace("</strong>", "[/b]");
                                            // Removes every remaining tag. The bracket tokens and
                                            // link markers survive because they contain no angle
                                            // brackets.
                                            tool = System.Text.RegularExpressions.Regex.Replace(tool, "<[^>]*>", string.Empty);
                                            if (haveAHRef)
                                            {
                                                tool = tool.Replace("{{{", "<a class=AENClink ");
                                                tool = tool.Replace("|||", ">");
                                                tool = tool.Replace("}}}", "</a>");
                                            }

                                            if (_More > 0)
                                            {

                                                // Words are counted by single spaces, so link
                                                // markers and tokens count as parts of words.
                                                // Example: More=3 on "a b c d e" keeps "a b c" and
                                                // appends "... " plus the read-more link.
                                                string[] words = tool.Split(' ');
                                                if (words.Length > _More)
                                                {
                                                    tool = "";
                                                    for (int i = 0; i < _More; i++)
                                                    {
                                                        tool += words[i];
                                                        if (i < _More - 1) tool += " ";
                                                    }
                                                    tool += "... " + popLink.Replace("[style]", "") + moreText + "</a>";
                                                    moreLinkDone = true;
                                                }


                                            }
                                            else
                                            {
                                                // A negative More counts characters. Example: -100
                                                // keeps the first 100 characters, which can cut
                                                // through a token or link marker.
                                                if (tool.Length > -_More)
                                                {
                                                    tool = tool.Substring(0, -_More);
                                                    tool += "... " + popLink.Replace("[style]", "") + moreText + "</a>";
                                                    moreLinkDone = true;
                                                }

                                            }

                                            tool = tool.Replace("[li]", "<li>");
                                            tool = tool.Replace("[/li]", "</li>");


                                            // When the date is placed before the body, paragraph
                                            // tokens are dropped so the date and the text stay on
                                            // one line.
                                            if (dateLeadingBody)
                                            {
                                                tool = tool.Replace("[p]", "");
                                                tool = tool.Replace("[/p]", "");
                                            }
                                            else
                                            {
                                                tool = tool.Replace("[p]", "<p style='margin-top:3px;margin-bottom:0'>");
                                                tool = tool.Replace("[/p]", "</p>");
                                            }
                                            tool = tool.Replace("[b]", "<b>");
                                            tool = tool.Replace("[/b]", "</b>");

                                            // Truncation can cut off a closing bold tag. If the
                                            // last <b> has no </b> after it, one is appended.
                                            iof = tool.LastIndexOf("<b>");
                                            if (iof >= 0)
                                            {
                                                int iof1 = tool.IndexOf("</b>", iof + 1);
                                                if (iof1 < 0) tool += "</b>";
                                            }
                                        }

                                        // Only for untruncated bodies. It removes the outer
                                        // ExternalClass div and the first paragraph's <p> and </p>
                                        // tags, so the first text joins the tile inline.
                                        if (!moreLinkDone && tool.StartsWith("<div class=\"ExternalClass"))
                                        {
                                            // workaround for outlook generated source
                                            int iof2 = tool.IndexOf(">");
                                            tool = tool.Substring(iof2 + 1);
                                            iof2 = tool.LastIndexOf("</div>");
                                            tool = tool.Substring(0, iof2);
                                            if (tool.StartsWith("<p>"))
                                            {
                                                iof2 = tool.IndexOf("</p>");
                                                if (iof2 > 0)
                                                {
                                                    tool = tool.Substring(0, iof2) + tool.Substring(iof2 + 4);
                                                    tool = tool.Substring(3);
                                                }
                                            }

                                        }

                                    }

                                }
                                catch (Exception errt)
                                {
                                    // A body error does not stop the tile: lit2 collects the
                                    // message, and since any lit2 text replaces the carousel, it
                                    // also stops the carousel from rendering.
                                    lit2 = lit2 + "<br>Body column error:" + errt.Message;
                                }

                                string iconAlt = "";
                                string imgOver = "";
                                try
                                {
                                    // Picture sources in order of preference: text embedded in the
                                    // body, the picture column, a library thumbnail, then the
                                    // first image attachment.
                                    if (pictureColumn == "embedded")
                                    {
                                        iconUrl = iconOver;
                                    }
                                    else if (!string.IsNullOrEmpty(pictureColumn) && item[pictureColumn] != null)
                                    {
                                        iconUrl = item[pictureColumn].ToString();
                                        if (trace) dmp += "<br>Picture=" + SPHttpUtility.HtmlEncode(iconUrl);
                                        // Rich image fields hold an img tag, and the value between
                                        // src=" and the next quote is taken. Hyperlink image
                                        // fields hold "url, description", and only the URL is
                                        // kept.
                                        if (iconUrl.StartsWith("<img"))
                                        {
                                            int iof = iconUrl.IndexOf("src=");
                                            if (iof > 0)
                                            {
                                                iconUrl = iconUrl.Substring(iof + 5);
                                                iof = iconUrl.IndexOf("\"");
                                                if (iof > 0) iconUrl = iconUrl.Remove(iof);
                                            }
                                        }
                                        else
                                        {
                                            int iof = iconUrl.IndexOf(",");
                                            if (iof >= 0)
                                                iconUrl = iconUrl.Substring(0, iof);
                                        }
                                    }
                                    else if (isLib) // HTML File or Image Picture Library
                                    {

                                        // Builds the thumbnail path in the library's _w folder.
                                        // Example: "/lib/sub/My pic.png" becomes "/lib/sub/_w/My
                                        // pic_png.jpg", and then spaces are encoded as %20.
                                        String piFile = item["FileRef"].ToString();

                                        int si = piFile.LastIndexOf("/");
                                        string sitesubfolder = piFile.Substring(0, si);

                                        string piFileName = piFile.Substring(si);

                                        iconUrl = sitesubfolder + "/_w" + piFileName.Replace(".", "_") + ".jpg";

                                        iconUrl = iconUrl.Replace(" ", "%20");

                                    }
                                    else if (containsAttachmentsColumn && (bool)item[attachmentColumn])
                                        foreach (string fn in item.Attachments)
                                        {
                                            if (trace) dmp += "<br>Attachment=" + SPHttpUtility.HtmlEncode(item.Attachments.UrlPrefix + fn);
                                            string fnl = fn.ToLower();
                                            if (fnl.EndsWith(".gif") || fnl.EndsWith(".jpg") || fnl.EndsWith(".png") || fnl.EndsWith(".jpeg"))
                                            {
                                                iconUrl = item.Attachments.UrlPrefix + fn;
                                                break;
                                            }
                                        }

                                    // Encodes quotes, spaces and parentheses so the URL can sit in
                                    // quoted attributes and in the unquoted CSS url() of the Owl
                                    // layout.
                                    if (!string.IsNullOrEmpty(iconUrl))
                                        iconUrl = iconUrl.Replace("'", "%27").Replace(" ", "%20").Replace("(", "%28").Replace(")", "%29");
                                    if (trace) dmp += "<br>Icon=" + SPHttpUtility.HtmlEncode(iconUrl);

                                    // The openpicture option shows the picture itself in a dialog.
                                    // Otherwise clickpicture makes the picture follow the item URL
                                    // or open the item's form in a dialog.
                                    if (openPicture)
                                    {
                                        imgOver = " style='cursor:pointer' onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + iconUrl + "', title:'Picture'})}tdql1();if(event.stopPropagation){event.stopPropagation();}event.cancelBubble=true;\"";
                                    }
                                    else if (clickPicture)
                                    {
                                        // When a link column exists but the item has no URL, the
                                        // picture gets no click handler at all.
                                        if (containsLinkField)
                                        {
                                            if (!string.IsNullOrEmpty(url) && _OpenNewWindow) imgOver = " style='cursor:pointer' onclick=\"javascript:window.open('" + url + "');\"";
                                            else if (!string.IsNullOrEmpty(url)) imgOver = " style='cursor:pointer' onclick=\"javascript:window.location.href='" + url + "';\"";
                                        }
                                        else
                                        {
                                            imgOver = " style='cursor:pointer' onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + PageUrl + item.ID + "', title:'" + popupTitle + "'" + popupWidth + "})}tdql1();if(event.stopPropagation){event.stopPropagation();}event.cancelBubble=true;\"";
                                        }
                                    }

                                }
                                catch (Exception erri) { dmp += "<li>Neither 'Icon' Column nor Attachment can be accessed:" + erri.Message; }

                                string dt = "";
                                if (_ShowDate)
                                {
                                    if (item[dateColumn] != null)
                                    {
                                        if (trace) dmp += "<br>Date=" + SPHttpUtility.HtmlEncode(item[dateColumn].ToString());
                                        // The dateformat option is used as a composite format
                                        // specifier. The default "d" gives the short date in the
                                        // server's culture.
                                        dt = String.Format("{0:" + dateFormat + "}", item[dateColumn]);
                                    }
                                }

                                // The first PDF attachment is linked below the body with a file
                                // icon.
                                if (containsAttachmentsColumn && (bool)item[attachmentColumn])
                                    foreach (string fn in item.Attachments)
                                    {
                                        string fnl = fn.ToLower();
                                        if (fnl.EndsWith(".pdf"))
                                        {
                                            pdfUrl = item.Attachments.UrlPrefix + fn;
                                            break;
                                        }
                                    }

                                string divStyle = "";
                                string divStyle2 = "";
                                string textCSLocal = _TitleCSS;

                                // Per-tile inline style: MenuCSS in the Owl layout, or relative
                                // positioning with full height in the carouFredSel layout, so the
                                // Likes paragraph can sit at the bottom of the tile.
                                if (_Responsive && !string.IsNullOrEmpty(_MenuCSS)) divStyle2 = _MenuCSS; 
                                else if (!_Responsive) divStyle2 = "position:relative;height:100%";

                                // An optional "Color" column holds "background,textcolor", for
                                // example "#003366,white". The first part overrides ItemBGColor
                                // and the second is added to the title CSS.
                                if (containsColor && item["Color"] != null)
                                {
                                    string[] color = item["Color"].ToString().Split(',');
                                    if (!string.IsNullOrEmpty(color[0])) divStyle = " style='background:" + color[0] + ";"+divStyle2+"'";
                                    if (color.Length > 1) textCSLocal += ";color:" + color[1];
                                }
                                else if (!string.IsNullOrEmpty(_ItemBGColor)) divStyle = " style='background:" + _ItemBGColor + ";"+divStyle2+"'";

                                jAll += "<div class=AENewsCarouselItem" + divStyle + ">";
                                if (boxShadow) 
                                    jAll += "<div class=AENewsCarouselBox style='margin-bottom:8px;padding:5px; border: solid 1px #EFEFEF;box-shadow: 3px 5px 15px #cccccc'>";

                                if (!string.IsNullOrEmpty(iconUrl))
                                {
                                    // Owl tiles show the picture as a CSS background, so imagesize
                                    // (background-size) controls how it fills the wrapper. The
                                    // click handler is moved into a combined style attribute.
                                    if (owlCarousel)
                                        if (string.IsNullOrEmpty(imgOver))
                                            jAll += "<div class=AENCiwrap><div class=AENCimage style='background-image:url(" + iconUrl + ")'></div></div>";
                                        else 
                                            jAll += "<div class=AENCiwrap><div class=AENCimage" + imgOver.Replace("style='cursor:pointer'","") +" style='cursor:pointer;background-image:url(" + iconUrl + ")'></div></div>";
                                    else
                                    {
                                        // With a fixed image height, the image sits in a box of
                                        // that height with overflow hidden, so taller images are
                                        // cropped.
                                        if (_IconHeight > 0) jAll += "<div class=AENewsCarouselImageBox style='width:" + iconWidth + "px;height:" + _IconHeight + "px;overflow:hidden'>";
                                        jAll += "<img border=0 class=AENewsCarouselImage src='" + iconUrl + "' alt='" + iconAlt + "' width='" + iconWidth + "'" + imgOver + "/>";
                                        if (_IconHeight > 0) jAll += "</div>";
                                    }
                                }

                                if (boxShadow) 
                                    jAll += "</div>";

                                string likes = "";
                                if (_ShowLikes)
                                {
                                    // Likes only appear when the list has a LikesCount column. The
                                    // counter and button ids are shared with AELikePage through
                                    // likeid.
                                    if (containsLikesCount)
                                    {
                                        likeid++;
                                        string likesCount = "";
                                        if (item["LikesCount"] != null)
                                        {
                                            likesCount = item["LikesCount"].ToString();
                                        }

                                        likes = "<p class=AENClikes style='position:absolute;bottom:0;right:12px'><span ID='LikeCount" + likeid + "' class='likecount'>" + likesCount + "</span><a href='#' onclick='AELikePage(" + likeid + ",\"" + webUrl + "\",\"" + list.ID.ToString() + "\"," + item.ID + ")' ID='LikeButton" + likeid + "' class='LikeButton'></a></p>";
                                        // In the carouFredSel layout, extra breaks keep the body
                                        // text above the absolutely positioned Likes line.
                                        if (!_Responsive) tool += "<br><br>";

                                    }
                                }

                                string newFlag = "";
                                // Example: with newflag=3, an item dated three days ago still
                                // shows the New icon today, and one dated four days ago does not.
                                // The date is parsed from the column's string form.
                                if (_NewFlag && item[dateColumn] != null)
                                {
                                    DateTime opdate = DateTime.Parse(item[dateColumn].ToString());
                                    if (opdate.AddDays(newFlagDays) >= System.DateTime.Today)
                                    {
                                        if (SPVersion > 14)
                                            newFlag = "<span class='ms-newdocument-iconouter'><img class='ms-newdocument-icon' src='/_layouts/15/images/spcommon.png?rev=40' alt='New' title='New'></span>";
                                        else
                                            newFlag = "<img src='/_layouts/" + locale + "/images/new.gif' alt='New' title='New' class='ms-newgif' />";
                                    }

                                }

                                // Caption width matches the tile width in the carouFredSel layout.
                                // Owl captions use padding only, and center alignment in the title
                                // CSS also centers the caption.
                                string cstd = "width:" + _IconSize + "px;margin-top:0px;margin-bottom:3px";
                                if (owlCarousel) cstd = "padding:5px";
                                if (textCSLocal.Contains("text-align:center")) cstd += ";text-align:center";

                                jAll += "<div class=AENewsCarouselCaption style='" + cstd + "'>";

                                bool showItemTitle = showTitle;
                                // Without a title column every title is "???", so the title is
                                // hidden rather than showing that placeholder.
                                if (title == "???" && string.IsNullOrEmpty(_TitleField)) showItemTitle = false;
                                if (showItemTitle)
                                {
                                    if (titleLink)
                                        jAll += "<span class=AENewsCarouselTitle style='" + textCSLocal + "'>" + popLink.Replace("[style]", "style='"+textCSLocal+"'") + SPHttpUtility.HtmlEncode(title) + newFlag + "</a></span>";
                                    else
                                        jAll += "<span class=AENewsCarouselTitle style='" + textCSLocal + "'>" + SPHttpUtility.HtmlEncode(title) + newFlag + "</a></span>";
                                    
                                }
                               


                                if (dt != "")
                                {
                                    // The dateposition option puts the date in front of the body
                                    // text; otherwise it is written as its own paragraph under the
                                    // title.
                                    if (dateLeadingBody)
                                        // added before/leading the abstract/body
                                        tool = "<span class=AENCdate>" + dt + "</span> - " + tool;
                                    else
                                        // added in title bar
                                        jAll += "<p class=AENCdate>" + dt + "</p>";
                                }

                                // added after main body
                                if (!string.IsNullOrEmpty(pdfUrl))
                                {
                                    // pdf found
                                    string pdfIcon = "/_layouts/images/" + SPUtility.MapToIcon(SPContext.Current.Web, pdfUrl, string.Empty);
                                    string pdfFile = "";
                                    int ipo = pdfUrl.LastIndexOf("/");
                                    // The link text is the file name without the directory and the
                                    // ".pdf" extension.
                                    if (ipo > 0) pdfFile = pdfUrl.Substring(ipo + 1).Replace(".pdf", "");

                                    tool += "<p style='margin:8px 0 0 0'><a href='" + pdfUrl + "' target=_blank title='view PDF..'><img style='display:inline-block;vertical-align:text-bottom' src='" + pdfIcon + "' border=0 /> " + pdfFile + "</a></p>";
                                }


                                // Closes the text div and the caption div, then places the Likes
                                // paragraph inside the tile before closing it.
                                if (owlCarousel)
                                    jAll += "<div class=AENewsCarouselText style='" + _MenuTextCSS + "'>" + tool + "</div></div>" + likes + "</div>";
                                else
                                    jAll += "<div class=AENewsCarouselText style='width:" + _IconSize + "px;" + _MenuTextCSS + "'>" + tool + "</div></div>" + likes + "</div>";



                                // Counts only tiles built without an exception. The count drives
                                // the empty message and the Owl column cap.
                                nbrItems++;
                            }
                            catch (Exception erre)
                            {
                                lit2 = lit2 + "<br>List column error:" + erre.Message;
                                if (trace) dmp += "<li>" + SPHttpUtility.HtmlEncode(erre.StackTrace);
                            }

                        }

                        // no items found
                        if (nbrItems == 0) footerText = emptyText;

                        // check errors
                        else if (lit2 != "") lit += lit2;
                        else
                         if (owlCarousel)
                        {
                            // The local string wpInstance (for example "AENewsCarousel7") becomes
                            // the element id that the script below targets.
                            lit += "<div id='" + wpInstance + "' class='owl-carousel owl-theme'>" + jAll + "</div>";
                            string jScript = "<script type=\"text/javascript\">\n";
                            // The placeholder id "#AENewsCarousel" is replaced with the real
                            // element id once the script is complete.
                            jScript += "var owl = $('#AENewsCarousel');\n";
                            jScript += "owl.owlCarousel({";
                            // Autoplay is only configured when Speed is positive. It loops, pauses
                            // on hover, and uses Speed times 1000 milliseconds.
                            if (_Speed > 0)
                            {
                                jScript += "   autoplay: true,\n";
                                jScript += "   autoplayTimeout:" + (_Speed * 1000) + ",\n";
                                jScript += "   loop: true,\n";
                                jScript += "   autoplayHoverPause: true,\n";
                            }
                            if (_ItemsToScroll > 1)
                                jScript += "   slideBy: " + _ItemsToScroll + ",\n";
                            if (autoWidth)
                                jScript += "   autoWidth: true,\n";
                            if (_ShowButtons)
                                jScript += "   nav: true,\n";
                            if (showBulletMenu) jScript += "   dots: true,\n";
                            else jScript += "   dots: false,\n";
                            jScript += "   margin: 10,";
                            // With the responsive option, narrow screens below 768px show one item
                            // and wider screens show the column count inserted below.
                            if (owlResponsive)
                            {
                                jScript += @"
                                  navText: ['',''],
                                  responsive:{
                                    0:{items: 1},
                                    768:{items:[NbrColumns]}
                                  }
                                })";
                            }
                            else
                            {
                                jScript += @"
                                  navText: ['','']
                                })";

                            }
                            // After the mouse leaves, autoplay is stopped and restarted so the
                            // hover pause does not leave the carousel halted.
                            if (_Speed > 0)
                            {
                                jScript += @"
                                    owl.on('mouseleave',function(){
                                        $(this).trigger('stop.owl.autoplay');
                                        $(this).trigger('play.owl.autoplay', [1000]);
                                    })";
                            }

                            // Replaces every "$" in the script, including any inside string
                            // literals, with the configured jQuery variable name.
                            if (jQueryToken != "$")
                                jScript = jScript.Replace("$", jQueryToken);

                            int nbrDisplayCols = _NbrColumns;
                            // Example: 3 columns but only 2 visible items gives 2, so Owl does not
                            // show empty slots.
                            if (nbrItems < _NbrColumns) nbrDisplayCols = nbrItems;

                            jScript = jScript.Replace("[NbrColumns]", nbrDisplayCols.ToString());
                            jScript = jScript.Replace("#AENewsCarousel", "#" + wpInstance);
                            jScript += "</script>\n";
                            lit += jScript;


                        }
                        else // carousel
                        {
                            // Templates live in the Images\AENewsCarouselWebpart folder next to
                            // the layouts folder. A missing file only adds a read error to lit.
                            int iof = rootFolder.LastIndexOf("\\");
                            string portalFolder = rootFolder.Substring(0, iof) + "\\Images\\AENewsCarouselWebpart\\";

                            try
                            {

                                // Hidden buttons select the _nb template. Otherwise the pager
                                // option selects the _pager template, and the default is html.txt.
                                // The script template below follows the same choice.
                                string fn = "html.txt";
                                if (!_ShowButtons) fn = "html_nb.txt";
                                else
                                        if (showPager) fn = "html_pager.txt";
                                string filename = portalFolder + fn;
                                if (trace) dmp += "<li>Get HTML template=" + filename;

                                StreamReader rdr = new StreamReader(filename);
                                string html1 = rdr.ReadToEnd();

                                // Vertical position of the navigation bar. Example: IconHeight 125
                                // gives 62; with IconHeight 0 and IconSize 250 it gives 117. The
                                // buttonposition option replaces the number with its own text.
                                int top = _IconSize / 2 - 8;
                                if (_IconHeight > 0) top = _IconHeight / 2;
                                string barStyle = top.ToString();
                                if (!string.IsNullOrEmpty(buttonPosition)) barStyle = buttonPosition;
                                if (trace) dmp += "<li>top=" + barStyle;


                                html1 = html1.Replace("[top]", barStyle);
                                html1 = html1.Replace("id=\"AENewsCarousel", "id=\"" + wpInstance);
                                // Example: 3 columns of 250px give 3*(250+14)+40 = 832px, and box
                                // shadow adds 3px per column for 841px.
                                int carouselWidth = _NbrColumns * (_IconSize + 14) + 40;
                                if (boxShadow) carouselWidth += _NbrColumns * 3;
                                html1 = "<div style='width:" + carouselWidth + "px'>" + html1 + "</div>";
                                // The template's [data] placeholder receives all tile HTML.
                                lit += html1.Replace("[data]", jAll);

                                rdr.Close();

                            }
                            catch (Exception errh)
                            {
                                lit += "<li>HTML File Read Error:" + errh.Message;
                            }


                            try
                            {
                                string fn = "jscript.txt";
                                if (!_ShowButtons) fn = "jscript_nb.txt";
                                else if (showPager) fn = "jscript_pager.txt";
                                StreamReader rdr = new StreamReader(portalFolder + fn);
                                string script = rdr.ReadToEnd();

                                string jScript = "";
                                jScript += "<script type=\"text/javascript\">\n";
                                // Fills [NbrColumns] and [ItemsToScroll] with the property values.
                                // [Speed] becomes milliseconds, or the text "false" to turn off
                                // automatic scrolling.
                                jScript += script.Replace("[NbrColumns]", _NbrColumns.ToString());

                                if (jQueryToken != "$")
                                    jScript = jScript.Replace("$", jQueryToken);

                                jScript = jScript.Replace("[ItemsToScroll]", _ItemsToScroll.ToString());

                                string speed = "false";
                                if (_Speed > 0) speed = (_Speed * 1000).ToString();
                                jScript = jScript.Replace("[Speed]", speed);

                                jScript = jScript.Replace("#AENewsCarousel", "#" + wpInstance);

                                jScript += "</script>\n";

                                lit += jScript;

                                rdr.Close();

                            }
                            catch (Exception errj)
                            {
                                lit += "<li>JScript File Read Error:" + errj.Message;
                            }


                        }



                    }
                    catch (Exception errl)
                    {
                        // Catches list lookup and any other failure after the site is open, and
                        // shows the encoded list name and message.
                        lit += "<br>Sharepoint Site or List not found:" + SPHttpUtility.HtmlEncode(listName) + "<br>" + SPHttpUtility.HtmlEncode(errl.Message);
                        if (trace) dmp += "<li>" + SPHttpUtility.HtmlEncode(errl.StackTrace);
                    }

                }
                else
                {
                    // An empty ListName is reported instead of reading any items.
                    lit = "No Sharepoint List defined!";
                }
            }

            catch (Exception err)
            {
                // Reached when the site or web cannot be opened. It replaces lit with the message.
                lit = "<br>Site not found:" + _SiteName + "<br>" + err.Message;
                if (trace) dmp += "<li>" + SPHttpUtility.HtmlEncode(err.StackTrace);
            }
            finally
            {
                // Only the objects this method opened are disposed. With an empty SiteName, web is
                // the context web and must stay open.
                if (!string.IsNullOrEmpty(_SiteName))
                {
                    if (isExternalSite && site != null) site.Dispose();
                    if (web != null) web.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes the header, optional Add New link, lit, footer, license text, the dialog loader
        /// and the combined CSS. It depends on fields set earlier in CreateChildControls and
        /// OnPreRender.
        /// </summary>
        protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
        {
            if (isDisabled) return;
            if (trace) dmp += "<li><b>Render</b>";

            // The {listurl} token in the header is replaced with the list's default view URL
            // captured in OnPreRender.
            if (!string.IsNullOrEmpty(headerText))
                writer.Write(headerText.Replace("{listurl}",listUrl));

            // The Add New link is shown only when enabled and the user may add items, as
            // determined in OnPreRender.
            if (_AddNewItem && isListAuthor)
            {
                if (SPVersion >= 14 && openLinkInDialog)
                {
                    // The dialog callback refreshes the page after the new form closes, so the new
                    // item appears in the carousel.
                    string sdlg = "javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + newItemUrl + "', title:'" + addNewItemCaption + "', dialogReturnValueCallback: function(dialogResult){SP.UI.ModalDialog.RefreshPage(dialogResult)}})}tdql1();\"";
                    lit = lit + "<p class=AENCnewitem><a class='ms-addnew' ID='idHomePageNewLink' href='#' onclick=\"" + sdlg + ">" + addNewItemCaption + "</a></p>";
                }
                else
                {
                    // Without dialogs, the link calls SharePoint's NewItem function and cancels
                    // the normal navigation.
                    lit = lit + "<p class=AENCnewitem><a class='ms-addnew' ID='idHomePageNewLink' href='" + newItemUrl + "' ONCLICK=\"javascript:NewItem('" + newItemUrl + "', true);javascript:return false;\" target='_self'>" + addNewItemCaption + "</a></p>";
                }
            }

            writer.Write(lit);

            if (!string.IsNullOrEmpty(footerText)) writer.Write("<span class=AENCfooter>" + footerText + "</span>");
            if (lic != "") writer.Write("<br>" + lic);

            // On version 15 and later, sp.ui.dialog.js is loaded on demand so the showModalDialog
            // calls in the tiles work. Likes also register reputation.js.
            if (SPVersion >= 15)
            {
                writer.Write("<script type=\"text/javascript\">\n");
                writer.Write("SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog', null);\n");
                if (_ShowLikes) writer.Write("SP.SOD.registerSod('reputation.js', '/_layouts/15/reputation.js');");
                writer.Write("</script>\n");
            }

            if (owlCarousel) {

                if (SPVersion == 14) cssStyle += " .s4-wpTopTable {table-layout:fixed} "; // due  conflict in html source with title column for SP 2010
                else if (SPVersion > 14) cssStyle += " #MSOZoneCell_WebPart" + this.ClientID + " {table-layout:fixed} "; // due conflict in html source with title column for SP 2013, until CU 5.2019 WebPart ID was not set
                // The maxwidth option caps the Owl carousel width in pixels, for example
                // maxwidth=900.
                if (!string.IsNullOrEmpty(owlMaxWidth)) cssStyle +=" .owl-carousel {max-width:"+owlMaxWidth+"px} ";

   // Owl CSS template. Its placeholders are replaced below with the scoping class, background
   // size, image height, item height and tile background.
   cssStyle += @"
                    [wpclass] .owl-item {float:left;text-align:left;height:[itemheight]px;[background]}
                    .AENCimage {position:absolute;top:0;left:0;right:0;bottom:0;background-repeat:no-repeat;background-size:[bkgrndsize]}
                    [wpclass] .AENCiwrap {position:relative; height:[iconheight]px}
                    .AENewsCarouselCaption {padding:5px}
                    .AENCdate {margin-bottom:5px !important}
                    [wpclass] .owl-nav {padding-top:3px}
                    [wpclass] .owl-prev {position:absolute;left:0;bottom:0;padding-left:0px !important;padding-right:10px !important}
                    [wpclass] .owl-prev:after {content:'\3008';font-size:10pt;color:black;line-height:10pt;padding-left:4px !important;padding-right:3px !important}
                    [wpclass] .owl-next {position:absolute;right:0;bottom:0;padding-left:4px !important;padding-right:3px !important}
                    [wpclass] .owl-next:after {content:'\3009';font-size:10pt;color:black;line-height:10pt;padding-left:7px !important}";

                // WP ClientID/CssClass not unique enough, increase weight
                cssStyle = cssStyle.Replace("[wpclass]", "." + wpClass);


                cssStyle = cssStyle.Replace("[bkgrndsize]", backgroundSize);
                cssStyle = cssStyle.Replace("[iconheight]", _IconHeight.ToString());
                cssStyle = cssStyle.Replace("[itemheight]", _ItemHeight.ToString());
                // Without an item background color the placeholder is removed, so the rule ends
                // with an empty declaration.
                if (!string.IsNullOrEmpty(_ItemBGColor))
                    cssStyle = cssStyle.Replace("[background]", "background:" + _ItemBGColor);
                else
                    cssStyle = cssStyle.Replace("[background]", "");

            }

            // Appended for both layouts, so cssStyle is never empty and the style block below is
            // always written.
            cssStyle += " .AENewsCarouselText {font-weight:normal} .AENCdate {font-weight:normal} .LikeButton {font-weight:normal}";

            if (!string.IsNullOrEmpty(cssStyle)) writer.Write("<style>" + cssStyle + "</style>");

            // Debug output is written last, below the content and styles, only when trace is on.
            if (trace) writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em;clear:both'>" + dmp + "</ul>");

        }
    }
}
