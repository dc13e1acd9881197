// Stand-in for what Mono's System.Web lacks of ASP.NET's web part framework, compiled into the web
// part's assembly on Mono: WebPartManager, WebPartZone, WebPartDisplayMode and ConnectionConsumerAttribute.
// The zone renders its parts' contents in a plain chrome (Mono's WebPart can't render its own tag). The
// manager is a control that the hosting page holds; it does for the page's web parts what SharePoint's
// web part manager does for them: edit mode (ToolPaneView=2 in the query) with a tool pane of their
// editor parts, shared personalization kept in App_Data/Personalization.xml, and a connection of each
// field provider to each [ConnectionConsumer] method that takes it.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace System.Web.UI.WebControls.WebParts
{
    public class WebPartDisplayMode
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ConnectionConsumerAttribute : Attribute
    {
        public ConnectionConsumerAttribute(string displayName) { }
    }

    public class WebPartZone : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single)]
        public ITemplate ZoneTemplate { get; set; }

        protected override void OnInit(EventArgs e)
        {
            if (ZoneTemplate != null) ZoneTemplate.InstantiateIn(this);
            base.OnInit(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            MethodInfo renderContents = typeof(WebControl).GetMethod("RenderContents", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (Control control in Controls)
            {
                WebPart part = control as WebPart;
                if (part == null || !part.Visible) continue;
                writer.Write("<div class='ms-webpart-chrome'>");
                if (!string.IsNullOrEmpty(part.Title)) writer.Write("<h2 class='ms-webpart-titleText'>" + HttpUtility.HtmlEncode(part.Title) + "</h2>");
                writer.Write("<div id='" + part.ClientID + "' class='" + part.CssClass + "'>");
                renderContents.Invoke(part, new object[] { writer });
                writer.Write("</div></div>");
            }
        }
    }

    public class WebPartManager : Control
    {
        public static readonly WebPartDisplayMode BrowseDisplayMode = new WebPartDisplayMode();
        public static readonly WebPartDisplayMode DesignDisplayMode = new WebPartDisplayMode();
        public static readonly WebPartDisplayMode EditDisplayMode = new WebPartDisplayMode();

        private List<WebPart> webParts = new List<WebPart>();
        // each personalizable property's value once the stored one is applied, by part and name
        private Dictionary<string, object> personalized = new Dictionary<string, object>();
        private XElement store;

        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            return (WebPartManager)page.Items[typeof(WebPartManager)];
        }

        public WebPartDisplayMode DisplayMode
        {
            get { return Page.Request.QueryString["ToolPaneView"] == "2" ? EditDisplayMode : BrowseDisplayMode; }
        }

        private string StorePath { get { return Page.Server.MapPath("~/App_Data/Personalization.xml"); } }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(WebPartManager)] = this;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            FindWebParts(Page);
            store = File.Exists(StorePath) ? XElement.Load(StorePath) : new XElement("personalization");
            foreach (WebPart part in webParts)
            {
                foreach (PropertyInfo property in part.GetType().GetProperties())
                {
                    if (!property.IsDefined(typeof(PersonalizableAttribute), true)) continue;
                    XElement saved = Stored(part, property);
                    if (saved != null)
                        property.SetValue(part, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString((string)saved.Attribute("value")), null);
                    personalized[part.ID + "|" + property.Name] = property.GetValue(part, null);
                }

                IWebPartField provider = part as IWebPartField;
                if (provider == null) continue;
                foreach (WebPart consumer in webParts)
                    foreach (MethodInfo method in consumer.GetType().GetMethods())
                        if (method.IsDefined(typeof(ConnectionConsumerAttribute), true) && method.GetParameters()[0].ParameterType.IsInstanceOfType(provider))
                            method.Invoke(consumer, new object[] { provider });
            }
        }

        private void FindWebParts(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is WebPart) webParts.Add((WebPart)control);
                else FindWebParts(control);
            }
        }

        private XElement Stored(WebPart part, PropertyInfo property)
        {
            foreach (XElement saved in store.Elements("property"))
                if ((string)saved.Attribute("page") == Page.AppRelativeVirtualPath && (string)saved.Attribute("part") == part.ID && (string)saved.Attribute("name") == property.Name)
                    return saved;
            return null;
        }

        // runs once every web part has rendered its data: keeps what they changed, then shows the tool pane
        protected override void Render(HtmlTextWriter writer)
        {
            bool changed = false;
            foreach (WebPart part in webParts)
            {
                foreach (PropertyInfo property in part.GetType().GetProperties())
                {
                    object before;
                    if (!personalized.TryGetValue(part.ID + "|" + property.Name, out before)) continue;
                    object value = property.GetValue(part, null);
                    if (Equals(before, value)) continue;
                    XElement saved = Stored(part, property);
                    if (saved == null)
                    {
                        saved = new XElement("property", new XAttribute("page", Page.AppRelativeVirtualPath), new XAttribute("part", part.ID), new XAttribute("name", property.Name));
                        store.Add(saved);
                    }
                    saved.SetAttributeValue("value", TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value));
                    changed = true;
                }
            }
            if (changed) store.Save(StorePath);

            if (DisplayMode != EditDisplayMode) return;
            writer.Write("<div class='ms-ToolPaneOuter'>");
            foreach (WebPart part in webParts)
            {
                // through the part's own type: Mono's WebPart has no CreateEditorParts
                MethodInfo create = part.GetType().GetMethod("CreateEditorParts");
                if (create == null) continue;
                foreach (EditorPart editor in (EditorPartCollection)create.Invoke(part, null))
                    editor.RenderControl(writer);
            }
            writer.Write("</div>");
        }
    }
}
