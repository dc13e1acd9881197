using System.Text.RegularExpressions;
using Xunit;

namespace AENewsCarousel.Tests
{
    public class CarouselTests
    {
        private static int Count(string html, string text) { return Regex.Matches(html, Regex.Escape(text)).Count; }

        [Fact]
        public void NewsCarouselShowsTheListItems()
        {
            string html = Harness.Render("News", "ListName=\"News\" More=\"3\" NbrColumns=\"2\"");
            Assert.Equal(3, Count(html, "<div class=AENewsCarouselItem"));
            Assert.Contains(">Alpha", html);
            Assert.Contains(">Gamma", html);
            Assert.Contains("one two three... <a class=AENewsCarouselLink", html);
            Assert.Contains("(read more)", html);
            Assert.Contains("owl.owlCarousel(", html);
            Assert.Contains("768:{items:2}", html);
        }
    }
}
