/*
 * An editor part that writes fixed product text and any license text into the tool pane; it edits
 * no properties, so syncing does nothing and applying always succeeds.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;



namespace AENewsCarouselWebpart
{
    public class MyEditor : EditorPart
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("ALTEVEL News Carousel Web Part" +
                "<br>&copy; 2022 <a href='http://www.northwind.example/sharepoint' title='Northwind Labs Sharepoint Homepage'>NORTHWIND LABS</a>");
            writer.Write("<br><span style='color:gray'>Version 1.1.42</span>");

            writer.Write("&nbsp;<a href='http://www.northwind.example/apps/page.asp?Q=5900' target=_blank>(Details..)</a>");
            // The license line is read from a static field on AENewsCarousel and written only when
            // that field is not the empty string.
            if (AENewsCarousel.licenseInfo != "")
            {
                writer.Write("<br/><font color=green>" + AENewsCarousel.licenseInfo + "</font>");
            }
        }

        public override void SyncChanges()
        { /* nothing to sync */ }

        /// <summary>
        /// Reports success without copying any values to the web part.
        /// </summary>
        public override bool ApplyChanges()
        {
            return true;
        }
    }
}
