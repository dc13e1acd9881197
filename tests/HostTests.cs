/*
 * Each test drives Harness to render or re-request a page hosting the carousel web part, then
 * checks the returned HTML for expected markup. Harness.Render takes a page name, the web part's
 * attribute text and, in some tests, a query string. Harness.Request fetches an already rendered
 * page again. SetInstallDate backdates a page's install date between the two, so the
 * evaluation-period tests depend on that call order.
 */
using System;
using Xunit;

namespace AENewsCarousel.Tests
{
    // what the host page does with the web part: connections, the tool pane, the evaluation across requests
    public class HostTests
    {
        [Fact]
        public void ConnectedFilterPicksTheListAndTheAudience()
        {
            // The bracketed list name takes the list from the connected filter value, so the
            // Events list's item appears.
            Assert.Contains(">Launch", Harness.Render("Connection", "ListName=\"[filter]\"", "Filter=Events"));

            // With a fixed list, the filter value Sales instead narrows the items: Beta must be
            // excluded while Alpha and Gamma remain.
            string html = Harness.Render("Audience", "ListName=\"News\"", "Filter=Sales");
            Assert.Contains(">Alpha", html);
            Assert.DoesNotContain(">Beta", html);
            Assert.Contains(">Gamma", html);
        }

        [Fact]
        public void EditModeShowsTheEditorPart()
        {
            // ToolPaneView=2 in the query string opens the tool pane, where the editor part shows
            // the header, version, remaining days and a style rule.
            string html = Harness.Render("Edit", "ListName=\"News\"", "ToolPaneView=2");
            Assert.Contains("ALTEVEL News Carousel Web Part", html);
            Assert.Contains("Version 1.1.42", html);
            Assert.Contains("30 day Evaluation period: 30 days left", html);
            Assert.Contains(".owl-carousel {max-width:999px}", html);
            // Re-requesting without ToolPaneView must leave the editor part out.
            Assert.DoesNotContain("ALTEVEL News Carousel Web Part", Harness.Request("Edit.aspx", ""));
        }

        [Fact]
        public void EvaluationRunsFromTheFirstRender()
        {
            Harness.Render("Evaluation", "ListName=\"News\"");
            // Backdating by 29 days after the first render leaves 1 of 30 days, and the items
            // still render.
            Harness.SetInstallDate("Evaluation", DateTime.Now.AddDays(-29));
            string html = Harness.Request("Evaluation.aspx", "ToolPaneView=2");
            Assert.Contains("30 day Evaluation period: 1 days left", html);
            Assert.Contains(">Alpha", html);
        }
    
        [Fact]
        public void EvaluationAndKeysFollowTheLicenceRules()
        {
            Harness.Render("Expired", "ListName=\"News\"");
            // At 31 days the window has passed, so the expiry notice replaces every carousel item.
            Harness.SetInstallDate("Expired", DateTime.Now.AddDays(-31));
            string html = Harness.Request("Expired.aspx", "");
            Assert.Contains("30 day Evaluation period has expired!<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5796'><font color=#cc0000>Evaluation Version</font>", html);
            Assert.DoesNotContain("AENewsCarouselItem", html);

            // These two malformed keys produce different messages: Invalid License Key for the
            // first, License Key Error for the second.
            html = Harness.Render("InvalidKey", "ListName=\"News\" LicenseKey=\"XYZ-1-2-3-4-5\"");
            Assert.Contains("Invalid License Key<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5796'><font color=#cc0000>Evaluation Version</font>", html);
            Assert.DoesNotContain("AENewsCarouselItem", html);

            Assert.Contains("License Key Error<br>", Harness.Render("BadKey", "ListName=\"News\" LicenseKey=\"AENC-2-x\""));
        }

        [Fact]
        public void AddNewItemLinkIsForAuthorsOnly()
        {
            Assert.Contains("<p class=AENCnewitem><a class='ms-addnew' ID='idHomePageNewLink' href='#' onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'http://127.0.0.1/Lists/News/NewForm.aspx', title:'Add new item'", Harness.Render("AddNew", "ListName=\"News\" AddNewItem=\"true\""));
            // Options popup=0 swaps the modal dialog link for a NewItem call, while the Events
            // list shows no link despite AddNewItem.
            Assert.Contains("ONCLICK=\"javascript:NewItem('http://127.0.0.1/Lists/News/NewForm.aspx', true);", Harness.Render("AddNewPlain", "ListName=\"News\" AddNewItem=\"true\" Options=\"popup=0\""));
            Assert.DoesNotContain("AENCnewitem", Harness.Render("AddNewDenied", "ListName=\"Events\" AddNewItem=\"true\""));
        }

        [Fact]
        public void TraceAppendsItsListAndDisabledRendersNothing()
        {
            // R%26D arrives as R&D and is HTML-encoded in the trace, as is the item title.
            string html = Harness.Render("Trace", "ListName=\"News\"", "AETrace=1&Filter=R%26D");
            Assert.Contains("<li><b>Render</b></ul>", html);
            Assert.Contains("<li>FieldConnection=R&amp;D", html);
            Assert.Contains("<li><b>3</b>: Gamma &lt;draft&gt;<br>Title=Gamma &lt;draft&gt;", html);
            // Either AEdisabled=1 or a title ending in /disabled renders only an empty div.
            Assert.Contains("<div id='news' class=''></div>", Harness.Render("Disabled", "ListName=\"News\"", "AEdisabled=1"));
            Assert.Contains("<div id='news' class=''></div>", Harness.Render("DisabledTitle", "ListName=\"News\" Title=\"News/disabled\""));
        }
    }
}
