/*
 * Renders pages of the test site with one carousel, set only by the attributes passed to
 * Harness.Render, and checks the HTML that comes back for its items, its scripts and the markup of
 * each layout. Each test builds its own page name, so every page file and its personalization stay
 * separate. The items, ids and list GUID expected here come from the site's
 * App_Data/SharePoint.xml.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace AENewsCarousel.Tests
{
    public class CarouselTests
    {
        /// <summary>
        /// Escapes the text so it matches literally and counts non-overlapping hits; Count("aaa",
        /// "aa") gives 1.
        /// </summary>
        private static int Count(string html, string text) { return Regex.Matches(html, Regex.Escape(text)).Count; }

        [Fact]
        public void NewsCarouselShowsTheListItems()
        {
            // Render adds TitleField="Title" and TooltipField="Body" itself, so only the extra
            // settings are passed.
            string html = Harness.Render("News", "ListName=\"News\" More=\"3\" NbrColumns=\"2\"");
            Assert.Equal(3, Count(html, "<div class=AENewsCarouselItem"));
            Assert.Contains(">Alpha", html);
            // The expected title has its angle brackets HTML-encoded, as &lt; and &gt;.
            Assert.Contains(">Gamma &lt;draft&gt;</a>", html);
            // Long text is expected to end in "..." straight before the item's link.
            Assert.Contains("one two three... <a class=AENewsCarouselLink", html);
            Assert.Contains("(read more)", html);
            Assert.Contains("owl.owlCarousel(", html);
            // With NbrColumns 2 the responsive settings are expected to show two items from a
            // width of 768.
            Assert.Contains("768:{items:2}", html);

            // two carousels on one page: each script sets up its own
            html = Harness.Render("TwoCarousels", "ListName=\"News\" /><ae:AENewsCarousel runat=\"server\" ID=\"events\" ListName=\"Events\"");
            // The backreference \1 ties each carousel's div id to the owl script that selects it;
            // Singleline lets .*? cross lines and stay lazy, so two matches mean two distinct ids,
            // each with its own script.
            Assert.Equal(2, Regex.Matches(html, "<div id='(AENewsCarousel\\d+)' class='owl-carousel owl-theme'>.*?var owl = \\$\\('#\\1'\\);", RegexOptions.Singleline).Count);
        }

        [Fact]
        public void ClassicCarouselFillsTheTemplates()
        {
            string html = Harness.Render("Classic", "ListName=\"News\" Responsive=\"false\" NbrColumns=\"2\" ItemsToScroll=\"1\" Speed=\"4\" IconHeight=\"100\"");
            // The number in the id differs between renders, hence \d+.
            Assert.Matches("<div id=\"AENewsCarousel\\d+\" class=\"AENewsCarousel\">", html);
            // With IconHeight 100 the next button is expected at top:50px.
            Assert.Matches("id=\"AENewsCarousel\\d+_next\" class=\"AENewsCarouselNext\" href=\"#\" style=\"top:50px\"", html);
            Assert.Matches("next: '#AENewsCarousel\\d+_next'", html);
            Assert.Equal(3, Count(html, "<div class=AENewsCarouselItem"));
            Assert.Contains("items: 2,", html);
            Assert.Contains("scroll: { items: 1 }", html);
            // Speed 4 is expected to show as auto: 4000.
            Assert.Contains("auto: 4000,", html);
        }

        [Fact]
        public void ClassicCarouselPicksTheTemplateOfItsButtons()
        {
            string html = Harness.Render("ClassicNoButtons", "ListName=\"News\" Responsive=\"false\" ShowButtons=\"false\" Options=\"pager=1\"");
            Assert.Contains("class=\"AENewsCarousel\">", html);
            // With ShowButtons false neither the next button nor the pager appears, even with
            // pager=1 in Options.
            Assert.DoesNotContain("_next", html);
            Assert.DoesNotContain("_pager", html);

            html = Harness.Render("ClassicPager", "ListName=\"News\" Responsive=\"false\" Options=\"pager=1\"");
            Assert.Matches("id=\"AENewsCarousel\\d+_pager\"", html);
            Assert.Matches("pagination: '#AENewsCarousel\\d+_pager'", html);
            Assert.Contains("_next", html);
        }
    
        [Fact]
        public void LikesShowTheCountAndTheLikeButton()
        {
            string html = Harness.Render("Likes", "ListName=\"News\" ShowLikes=\"true\"");
            Assert.Contains("src='/_layouts/15/images/AENewsCarouselWebpart/AELikes.js'", html);
            // \1 requires the same number in LikeCount, in AELikePage's first argument and in
            // LikeButton; the site URL, the list GUID and item ID 1 follow it.
            Assert.Matches("<span ID='LikeCount(\\d+)' class='likecount'>5</span><a href='#' onclick='AELikePage\\(\\1,\"http://127.0.0.1\",\"0b6f6c1e-5d2a-4c7e-9a51-3f1e2d4c5b6a\",1\\)' ID='LikeButton\\1'", html);
            // The second item, ID 2, is expected with an empty count.
            Assert.Matches("class='likecount'></span><a href='#' onclick='AELikePage\\(\\d+,\"http://127.0.0.1\",\"0b6f6c1e-5d2a-4c7e-9a51-3f1e2d4c5b6a\",2\\)'", html);
            Assert.Contains("SP.SOD.registerSod('reputation.js', '/_layouts/15/reputation.js');", html);
        }
    
        [Fact]
        public void ItemsShowTheirPictureTextNewFlagAndColor()
        {
            string html = Harness.Render("Pictures", "ListName=\"Pictures\" PictureField=\"Picture\" More=\"-7\" Options=\"newflag=10000\"");
            Assert.Contains("background-image:url(/img/a.jpg)", html);
            Assert.Contains("background-image:url(/img/b.png)", html);
            // Attachment URLs come from SPListItem.Attachments: web URL, list folder,
            // /Attachments/, the item ID, then the file name, here item 3.
            Assert.Contains("background-image:url(http://127.0.0.1/Lists/Pictures/Attachments/3/c.gif)", html);
            // The icon name follows the stub's MapToIcon, where doc.pdf gives icpdf.png.
            Assert.Contains("<a href='http://127.0.0.1/Lists/Pictures/Attachments/3/doc.pdf' target=_blank title='view PDF..'><img style='display:inline-block;vertical-align:text-bottom' src='/_layouts/images/icpdf.png' border=0 /> doc</a>", html);
            Assert.Contains("red sky... <a class=AENewsCarouselLink", html);
            // newflag=10000 is expected to flag exactly one item as new.
            Assert.Equal(1, Count(html, "class='ms-newdocument-icon'"));
            Assert.Contains("<div class=AENewsCarouselItem style='background:#ff0000;'>", html);
            Assert.Contains("<span class=AENewsCarouselTitle style=';color:#ffffff'>", html);

            html = Harness.Render("Embedded", "ListName=\"Pictures\" Options=\"picturecolumn=embedded\"");
            Assert.Contains("background-image:url(/img/d.jpg)", html);
        }
    }
}
