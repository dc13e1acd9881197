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
            Assert.Contains(">Launch", Harness.Render("Connection", "ListName=\"[filter]\"", "Filter=Events"));

            string html = Harness.Render("Audience", "ListName=\"News\"", "Filter=Sales");
            Assert.Contains(">Alpha", html);
            Assert.DoesNotContain(">Beta", html);
            Assert.Contains(">Gamma", html);
        }

        [Fact]
        public void EditModeShowsTheEditorPart()
        {
            string html = Harness.Render("Edit", "ListName=\"News\"", "ToolPaneView=2");
            Assert.Contains("ALTEVEL News Carousel Web Part", html);
            Assert.Contains("Version 1.1.42", html);
            Assert.Contains("30 day Evaluation period: 30 days left", html);
            Assert.Contains(".owl-carousel {max-width:999px}", html);
            Assert.DoesNotContain("ALTEVEL News Carousel Web Part", Harness.Request("Edit.aspx", ""));
        }

        [Fact]
        public void EvaluationRunsFromTheFirstRender()
        {
            Harness.Render("Evaluation", "ListName=\"News\"");
            Harness.SetInstallDate("Evaluation", DateTime.Now.AddDays(-29));
            string html = Harness.Request("Evaluation.aspx", "ToolPaneView=2");
            Assert.Contains("30 day Evaluation period: 1 days left", html);
            Assert.Contains(">Alpha", html);
        }
    }
}
