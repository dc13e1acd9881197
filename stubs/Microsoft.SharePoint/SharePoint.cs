// Stand-in for the SharePoint host's server API (Microsoft.SharePoint.dll): not SharePoint, only the
// members that src/ calls. The farm, its webs, lists, views and items are read from the site's
// App_Data/SharePoint.xml (README.md describes it); unknown webs, lists, views and fields throw, as
// SharePoint does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        public static SPFarm Local { get { return new SPFarm(); } }
        public Version BuildVersion { get { return new Version((string)SPData.Farm.Attribute("buildVersion")); } }
    }
}

namespace Microsoft.SharePoint
{
    internal static class SPData
    {
        // the data file, read once a request
        public static XElement Farm
        {
            get
            {
                HttpContext context = HttpContext.Current;
                XElement farm = (XElement)context.Items[typeof(SPData)];
                if (farm == null)
                {
                    farm = XDocument.Load(context.Server.MapPath("~/App_Data/SharePoint.xml")).Root;
                    context.Items[typeof(SPData)] = farm;
                }
                return farm;
            }
        }

        public static string Authority { get { return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority); } }
    }

    public class SPContext
    {
        /// <summary>
        /// SharePoint gives null here outside a SharePoint request; this stub always makes a new
        /// context, and its Site and Web are built anew on each read from the request's authority.
        /// </summary>
        public static SPContext Current { get { return new SPContext(); } }
        public SPSite Site { get { return new SPSite(SPData.Authority); } }
        public SPWeb Web { get { return Site.OpenWeb(); } }
        public SPFormContext FormContext { get { return new SPFormContext(); } }
    }

    public class SPFormContext
    {
        // a web part page is no list form
        public SPControlMode FormMode { get { return SPControlMode.Invalid; } }
    }

    public class SPSite : IDisposable
    {
        private string url;

        public SPSite(string requestUrl)
        {
            if (new Uri(requestUrl).GetLeftPart(UriPartial.Authority) != SPData.Authority)
                throw new FileNotFoundException("The Web application at " + requestUrl + " could not be found.");
            url = requestUrl.TrimEnd('/');
        }

        public SPWeb OpenWeb() { return FindWeb(url); }
        public SPWeb OpenWeb(string name) { return FindWeb(SPData.Authority + "/" + name.Trim('/')); }

        private static SPWeb FindWeb(string webUrl)
        {
            foreach (XElement data in SPData.Farm.Elements("web"))
            {
                SPWeb web = new SPWeb(data);
                if (string.Equals(web.Url, webUrl, StringComparison.OrdinalIgnoreCase)) return web;
            }
            throw new FileNotFoundException("There is no Web named \"" + webUrl + "\".");
        }

        /// <summary>
        /// Does nothing in this stub, as SPWeb.Dispose below, unlike SharePoint, where disposing a
        /// site or web that the code opened frees its resources.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal XElement data;
        internal SPWeb(XElement data) { this.data = data; }

        public string Url { get { return SPData.Authority + ((string)data.Attribute("url")).TrimEnd('/'); } }
        public uint Language { get { return (uint)data.Attribute("language"); } }
        public SPListCollection Lists { get { return new SPListCollection(this); } }
        public void Dispose() { }
    }

    public class SPListCollection
    {
        private SPWeb web;
        internal SPListCollection(SPWeb web) { this.web = web; }

        public SPList this[string title]
        {
            get
            {
                foreach (XElement data in web.data.Elements("list"))
                    if (string.Equals((string)data.Attribute("title"), title, StringComparison.OrdinalIgnoreCase)) return new SPList(web, data);
                throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.Url + "'.");
            }
        }
    }

    public enum SPBasePermissions { AddListItems = 2 }

    public enum PAGETYPE { PAGE_DISPLAYFORM = 4, PAGE_NEWFORM = 8 }

    public class SPList
    {
        internal SPWeb web;
        internal XElement data;
        internal SPList(SPWeb web, XElement data) { this.web = web; this.data = data; }

        // the list's folder, relative to its web (Lists/News)
        internal string RootFolder { get { return (string)data.Attribute("url"); } }

        public Guid ID { get { return new Guid((string)data.Attribute("id")); } }
        public int BaseTemplate { get { return (int?)data.Attribute("baseTemplate") ?? 100; } }
        public string DefaultViewUrl { get { return new Uri(web.Url).AbsolutePath.TrimEnd('/') + "/" + RootFolder + "/AllItems.aspx"; } }
        public SPFieldCollection Fields { get { return new SPFieldCollection(this); } }
        public SPViewCollection Views { get { return new SPViewCollection(this); } }
        public SPFormCollection Forms { get { return new SPFormCollection(this); } }
        public SPListItemCollection Items { get { return new SPListItemCollection(this, 0); } }
        /// <summary>
        /// Only the view's row limit is applied: SharePoint runs the view's query, sort and scope,
        /// while this stub returns the list's first items in file order.
        /// </summary>
        public SPListItemCollection GetItems(SPView view) { return new SPListItemCollection(this, view.RowLimit); }
        /// <summary>
        /// The CAML in query.Query is ignored in this stub, unlike SharePoint; only RowLimit
        /// counts, and 0 gives every item.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query) { return new SPListItemCollection(this, query.RowLimit); }

        public bool DoesUserHavePermissions(SPBasePermissions permissions)
        {
            // Only AddListItems is checked, from the list's canAdd attribute; any other permission
            // gives true in this stub, whereas SharePoint checks the current user's rights for
            // whatever mask is passed.
            return permissions != SPBasePermissions.AddListItems || (bool?)data.Attribute("canAdd") == true;
        }
    }

    public class SPFormCollection
    {
        private SPList list;
        internal SPFormCollection(SPList list) { this.list = list; }
        public SPForm this[PAGETYPE type] { get { return new SPForm(list.RootFolder + (type == PAGETYPE.PAGE_NEWFORM ? "/NewForm.aspx" : "/DispForm.aspx")); } }
    }

    public class SPForm
    {
        internal SPForm(string url) { Url = url; }
        public string Url { get; private set; }
    }

    public enum SPViewScope { Default, Recursive, RecursiveAll, FilesOnly }

    public class SPViewCollection
    {
        private SPList list;
        internal SPViewCollection(SPList list) { this.list = list; }

        public SPView this[string title]
        {
            get
            {
                foreach (XElement data in list.data.Elements("view"))
                    if ((string)data.Attribute("title") == title) return new SPView(data);
                throw new ArgumentException("Value does not fall within the expected range.");
            }
        }
    }

    public class SPView
    {
        private XElement data;
        internal SPView(XElement data) { this.data = data; }

        public uint RowLimit { get { return (uint?)data.Attribute("rowLimit") ?? 30; } }
        public SPViewScope Scope { get { return (SPViewScope)Enum.Parse(typeof(SPViewScope), (string)data.Attribute("scope") ?? "Default"); } }
        public string Query { get { return (string)data.Attribute("query") ?? ""; } }
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public uint RowLimit { get; set; }
    }

    public enum SPFieldType { Integer, Text, Note, DateTime, Counter, Choice, Boolean, Number, URL, Attachments }

    public class SPField
    {
        private XElement data;
        internal SPField(XElement data) { this.data = data; }

        public string InternalName { get { return (string)data.Attribute("name"); } }
        public string Title { get { return (string)data.Attribute("title") ?? InternalName; } }
        public SPFieldType Type { get { return (SPFieldType)Enum.Parse(typeof(SPFieldType), (string)data.Attribute("type")); } }
    }

    public class SPFieldCollection : IEnumerable
    {
        private SPList list;
        internal SPFieldCollection(SPList list) { this.list = list; }

        // a field by its display or internal name, or null
        internal SPField Find(string name)
        {
            foreach (SPField field in this)
                if (field.Title == name || field.InternalName == name) return field;
            return null;
        }

        public bool ContainsField(string name) { return Find(name) != null; }

        public IEnumerator GetEnumerator()
        {
            foreach (XElement data in list.data.Elements("field")) yield return new SPField(data);
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        private List<SPListItem> items = new List<SPListItem>();

        internal SPListItemCollection(SPList list, uint rowLimit)
        {
            foreach (XElement data in list.data.Elements("item"))
                if (rowLimit == 0 || items.Count < rowLimit) items.Add(new SPListItem(list, data));
        }

        public int Count { get { return items.Count; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class SPListItem
    {
        private SPList list;
        private XElement data;
        internal SPListItem(SPList list, XElement data) { this.list = list; this.data = data; }

        public int ID { get { return (int)data.Attribute("ID"); } }
        public string Title { get { return (string)this["Title"]; } }

        // the item's value typed by its field, as SharePoint returns it; null where it has none
        public object this[string fieldName]
        {
            get
            {
                SPField field = list.Fields.Find(fieldName);
                if (field == null) throw new ArgumentException("Value does not fall within the expected range.");
                string value = (string)data.Attribute(field.InternalName) ?? (string)data.Element(field.InternalName);
                if (field.Type == SPFieldType.Attachments) return !string.IsNullOrEmpty(value);
                if (value == null) return null;
                switch (field.Type)
                {
                    case SPFieldType.DateTime: return DateTime.Parse(value, CultureInfo.InvariantCulture);
                    case SPFieldType.Boolean: return XmlConvert.ToBoolean(value);
                    case SPFieldType.Number: return double.Parse(value, CultureInfo.InvariantCulture);
                    case SPFieldType.Integer:
                    case SPFieldType.Counter: return int.Parse(value, CultureInfo.InvariantCulture);
                    default: return value;
                }
            }
        }

        public SPAttachmentCollection Attachments { get { return new SPAttachmentCollection(list.web.Url + "/" + list.RootFolder + "/Attachments/" + ID + "/", (string)data.Attribute("Attachments")); } }
    }

    public class SPAttachmentCollection : IEnumerable
    {
        private string names;
        internal SPAttachmentCollection(string urlPrefix, string names) { UrlPrefix = urlPrefix; this.names = names ?? ""; }

        public string UrlPrefix { get; private set; }
        public IEnumerator GetEnumerator() { return names.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).GetEnumerator(); }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }

    public class CssRegistration
    {
        // adds the stylesheet's link to the current page's head, once
        public static void Register(string name)
        {
            Page page = HttpContext.Current.Handler as Page;
            if (page == null || page.Header == null || page.Items.Contains("CssRegistration " + name)) return;
            page.Items["CssRegistration " + name] = true;
            HtmlLink link = new HtmlLink();
            link.Href = name;
            link.Attributes["rel"] = "stylesheet";
            page.Header.Controls.Add(link);
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public class SPHttpUtility
    {
        public static string HtmlEncode(string value) { return HttpUtility.HtmlEncode(value); }
    }

    public class SPUtility
    {
        // the icon file of a file type, as the layouts images folder names it (icpdf.png)
        public static string MapToIcon(SPWeb web, string fileName, string progId)
        {
            // The web and progId are ignored and any extension makes a name (doc.pdf gives
            // icpdf.png), whereas SharePoint looks the file type up in its own icon mapping.
            return "ic" + Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant() + ".png";
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    // Stand-in for SharePoint's Query String (URL) Filter web part: provides the value of the query
    // string parameter QueryStringParameterName to the web part it is connected to.
    public class QueryStringFilterWebPart : WebPart, IWebPartField
    {
        public string QueryStringParameterName { get; set; }

        public void GetFieldValue(FieldCallback callback) { callback(Page.Request.QueryString[QueryStringParameterName]); }
        public PropertyDescriptor Schema { get { return null; } }
    }
}
