/*
 * Renders carousel pages against the test site's data and checks which web, list, view and items
 * the web part picks, the message it writes when a site, list, view or column is missing, and how
 * keys of the Options string, split by '|', change the header, footer, titles, links and dates.
 * The third argument to Render is the page's query string.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace AENewsCarousel.Tests
{
    // which items the web part shows, and how the options string shapes them
    public class DataTests
    {
        [Fact]
        public void SiteListAndViewAreChosenBySettingsAndQuery()
        {
            // SiteName picks the subsite team, whose News list holds other items than the root's.
            Assert.Contains(">Team news", Harness.Render("SubSite", "SiteName=\"team\" ListName=\"News\""));
            // The view Latest is expected to yield two items.
            Assert.Equal(2, Regex.Matches(Harness.Render("View", "ListName=\"News\" ViewName=\"Latest\""), "<div class=AENewsCarouselItem").Count);
            // ListName "[list]" takes the list's name from the query parameter list, here Events.
            Assert.Contains(">Launch", Harness.Render("QueryList", "ListName=\"[list]\"", "list=Events"));
        }

        [Fact]
        public void MissingDataGivesItsMessage()
        {
            Assert.Contains("No Sharepoint List defined!", Harness.Render("NoList", ""));
            Assert.Contains("Site not found:nosite", Harness.Render("UnknownSite", "SiteName=\"nosite\" ListName=\"News\""));
            Assert.Contains("Sharepoint Site or List not found:Nowhere", Harness.Render("UnknownList", "ListName=\"Nowhere\""));
            Assert.Contains("Sharepoint View not found: Nothing", Harness.Render("UnknownView", "ListName=\"News\" ViewName=\"Nothing\""));
            Assert.Contains("URL column not found:Link", Harness.Render("UnknownUrl", "ListName=\"News\" URLField=\"Link\""));
            // The empty key gives the footer text when the list has no items.
            Assert.Contains("<span class=AENCfooter>No news today</span>", Harness.Render("EmptyList", "ListName=\"Empty\" Options=\"empty=No news today\""));
        }

        [Fact]
        public void ScheduledItemsShowOnlyWhileCurrent()
        {
            // Only the item whose schedule covers the current time may show.
            string html = Harness.Render("Schedule", "ListName=\"Pictures\"");
            Assert.Contains(">Url", html);
            Assert.DoesNotContain(">Later", html);
            Assert.DoesNotContain(">Ended", html);
        }

        [Fact]
        public void OptionsShapeHeaderFooterTitlesLinksAndDates()
        {
            string html = Harness.Render("Options", "ListName=\"News\" ShowDate=\"true\" Options=\"header=All news: {listurl}|footer=End|showtitle=0|dateformat=yyyy-MM-dd\"");
            Assert.Contains("All news: /Lists/News/AllItems.aspx", html);
            Assert.Contains("<span class=AENCfooter>End</span>", html);
            Assert.DoesNotContain("AENewsCarouselTitle", html);
            Assert.Contains("<p class=AENCdate>2020-01-01</p>", html);

            html = Harness.Render("PlainLinks", "ListName=\"News\" Options=\"popup=0\"", "from=O'Brien");
            // The Source parameter is the page's own URL, encoded: /PlainLinks.aspx?from=O'Brien
            // becomes %2FPlainLinks.aspx%3Ffrom%3DO%27Brien.
            Assert.Contains("<a class=AENewsCarouselLink style='' href='http://127.0.0.1/Lists/News/DispForm.aspx?ID=1&Source=%2FPlainLinks.aspx%3Ffrom%3DO%27Brien'>Alpha</a>", html);
            Assert.DoesNotContain("showModalDialog({url:", html);

            // link=0 is expected to leave the title without an href.
            Assert.Contains("<span class=AENewsCarouselTitle style=''>Alpha</a></span>", Harness.Render("NoLinks", "ListName=\"News\" Options=\"link=0\""));
        }
    }
}
