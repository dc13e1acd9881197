using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace AENewsCarousel.Tests
{
    // Runs pages of the test site (tests/site, laid out as the host lays it out) through ASP.NET's own runtime.
    public class Harness : MarshalByRefObject
    {
        public static readonly string Site = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site");
        private static Harness host;

        public string Get(string page, string query)
        {
            StringWriter writer = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, writer));
            return writer.ToString();
        }

        public override object InitializeLifetimeService() { return null; }

        public static string Request(string page, string query)
        {
            lock (Site)
            {
                if (host == null)
                {
                    Directory.CreateDirectory(Path.Combine(Site, "bin"));
                    foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                        File.Copy(dll, Path.Combine(Site, "bin", Path.GetFileName(dll)), true);
                    File.Delete(Path.Combine(Site, "App_Data", "Personalization.xml"));
                    host = (Harness)ApplicationHost.CreateApplicationHost(typeof(Harness), "/", Site);
                }
                return host.Get(page, query);
            }
        }

        // writes a web part page with the carousel set by these attributes, then requests it
        public static string Render(string page, string attributes, string query = "")
        {
            File.WriteAllText(Path.Combine(Site, page + ".aspx"),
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
            return Request(page + ".aspx", query);
        }
    }
}
