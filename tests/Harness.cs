/*
 * Hosts the test site in its own ASP.NET application domain and returns the HTML of a page
 * requested from it. Request writes the page markup, creates the host on the first call and passes
 * the request across domains to Get, which runs it through HttpRuntime and waits for it to end.
 * Render builds the markup of a web part page around one carousel; SetInstallDate edits the stored
 * personalization that the web part manager reads on the next request. Both lock on Site, so
 * requests and edits of the store never overlap.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;

namespace AENewsCarousel.Tests
{
    // Runs pages of the test site (tests/site, laid out as the host lays it out) through ASP.NET's own runtime.
    public class Harness : MarshalByRefObject
    {
        /// <summary>
        /// Also the object every method locks on.
        /// </summary>
        public static readonly string Site = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site");
        /// <summary>
        /// A proxy into the application's domain, created once and kept for all tests.
        /// </summary>
        private static Harness host;

        /// <summary>
        /// Runs in the application's domain; HttpRuntime may finish the request on another thread,
        /// so the writer is read only after EndOfRequest signals Ended.
        /// </summary>
        public string Get(string page, string query)
        {
            StringWriter writer = new StringWriter();
            WorkerRequest request = new WorkerRequest(page, query, writer);
            HttpRuntime.ProcessRequest(request);
            request.Ended.WaitOne();
            return writer.ToString();
        }

        /// <summary>
        /// A null lease keeps the proxy alive for the whole test run; without it the cached host
        /// could expire between tests.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        private class WorkerRequest : SimpleWorkerRequest
        {
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);

            public WorkerRequest(string page, string query, TextWriter output) : base(page, query, output) { }

            public override void EndOfRequest() { Ended.Set(); }

            // as the FastCGI host maps a path: the application's folder, then the rest of the path
            public override string MapPath(string path)
            {
                // Drops the application path from the front of the virtual path and appends the
                // rest to the application's folder; with the application at "/",
                // "/App_Data/SharePoint.xml" becomes the site folder followed by
                // "App_Data/SharePoint.xml".
                return GetAppPathTranslated() + path.Substring(GetAppPath().Length).TrimStart('/');
            }
        }

        public static string Request(string page, string query, string markup = null)
        {
            lock (Site)
            {
                // A page is written before each request, so a test always gets its own current
                // markup.
                if (markup != null) File.WriteAllText(Path.Combine(Site, page), markup);
                if (host == null)
                {
                    // CreateApplicationHost loads Harness in the new domain from the site's bin,
                    // so the test assemblies are copied there first.
                    Directory.CreateDirectory(Path.Combine(Site, "bin"));
                    foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                        File.Copy(dll, Path.Combine(Site, "bin", Path.GetFileName(dll)), true);
                    // Clears personalization left by earlier runs before the application starts.
                    File.Delete(Path.Combine(Site, "App_Data", "Personalization.xml"));
                    host = (Harness)ApplicationHost.CreateApplicationHost(typeof(Harness), "/", Site);
                }
                return host.Get(page, query);
            }
        }

        // writes a web part page with the carousel set by these attributes, then requests it
        public static string Render(string page, string attributes, string query = "")
        {
            // The carousel's attributes go last in its tag, so a test can close it and add further
            // markup, as the two-carousel test does.
            return Request(page + ".aspx", query,
                "<%@ Page Language=\"C#\" %>\n" +
                "<%@ Register Assembly=\"AENewsCarouselWebpart\" Namespace=\"AENewsCarouselWebpart\" TagPrefix=\"ae\" %>\n" +
                "<%@ Register Assembly=\"AENewsCarouselWebpart\" Namespace=\"System.Web.UI.WebControls.WebParts\" TagPrefix=\"wp\" %>\n" +
                "<%@ Register Assembly=\"Microsoft.SharePoint\" Namespace=\"Microsoft.SharePoint.WebPartPages\" TagPrefix=\"sp\" %>\n" +
                "<html><head runat=\"server\"></head><body><form runat=\"server\">\n" +
                "<wp:WebPartManager runat=\"server\" ID=\"manager\" />\n" +
                "<wp:WebPartZone runat=\"server\" ID=\"zone\"><ZoneTemplate>\n" +
                "<sp:QueryStringFilterWebPart runat=\"server\" ID=\"filter\" QueryStringParameterName=\"Filter\" />\n" +
                "<ae:AENewsCarousel runat=\"server\" ID=\"news\" TitleField=\"Title\" TooltipField=\"Body\" " + attributes + " />\n" +
                "</ZoneTemplate></wp:WebPartZone>\n" +
                "</form></body></html>\n");
        }

        // moves the install date that the host keeps for the carousel of a page
        public static void SetInstallDate(string page, DateTime date)
        {
            lock (Site)
            {
                // The file must already exist: it is deleted when the host is first created and
                // written only when a render stores a changed property.
                string path = Path.Combine(Site, "App_Data", "Personalization.xml");
                XElement store = XElement.Load(path);
                foreach (XElement property in store.Elements("property"))
                    if ((string)property.Attribute("page") == "~/" + page + ".aspx" && (string)property.Attribute("name") == "InstallDate")
                        property.SetAttributeValue("value", TypeDescriptor.GetConverter(typeof(DateTime)).ConvertToInvariantString(date));
                store.Save(path);
            }
        }
    }
}
