using System.Linq;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// HTML texts become spans: tags give the formatting, entities are decoded, and a link's tap
    /// runs LinkCommand with the link's data (its href and the label's parameter).
    /// </summary>
    public class LabelHtmlSimpleTests
    {
        [Fact]
        public void TagsFormatSpansAndLinksRunTheLinkCommandWithTheirHref()
        {
            Support.TestPlatformServices.Init();
            LinkData tapped = null;
            var label = new LabelHtmlSimple
            {
                LinkCommand = new Command(p => tapped = (LinkData)p),
                LinkCommandParameter = 7,
                Html = "<b>Terms</b> &amp; more<br/><a href=\"https://x.test/nda?external=1\">read</a>"
            };

            var spans = label.FormattedText.Spans;
            Assert.Equal(new[] { "Terms", " & more", "\n", "read" }, spans.Select(s => s.Text));
            Assert.Equal(FontAttributes.Bold, spans[0].FontAttributes);
            Assert.Equal(FontAttributes.None, spans[1].FontAttributes);
            Assert.Equal(TextDecorations.Underline, spans[3].TextDecorations);

            var tap = (TapGestureRecognizer)spans[3].GestureRecognizers.Single();
            tap.Command.Execute(tap.CommandParameter);
            Assert.Equal("https://x.test/nda?external=1", tapped.GetAttributeValue("href"));
            Assert.Equal(7, tapped.LinkCommandParameter);
            Assert.Empty(spans[0].GestureRecognizers);
        }
    }
}
