/*
 * Turns a small subset of HTML into a FormattedString with one span per text run or line break,
 * each formatted by the tags open around it. Parse walks the tokens left to right, keeping a list
 * of open tag names and a stack of link attribute texts in step. MakeSpan reads both to set the
 * font, underline, style and tap handler of each span.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Input;
using GarmeRia.UI.Common.Helpers;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// A label that shows simple HTML: b/strong bold, i/em italic, u underlined, br and the end of
    /// p as line breaks, and a links that are underlined and run LinkCommand with a
    /// <see cref="LinkData"/> of the link's attributes and LinkCommandParameter. Every span takes
    /// BaseSpanStyle; with a StyleIdentifier, a span inside a tag takes the resource style
    /// "{StyleIdentifier}_{tag}" instead.
    /// </summary>
    public class LabelHtmlSimple : Label
    {
        /// <summary>
        /// A match is either a tag or a run of text up to the next &lt;. For a tag, group 1 is the
        /// closing slash, group 2 the name and group 3 the rest up to &gt;; for text, group 4 holds
        /// the run.
        /// </summary>
        private static readonly Regex _tokens = new Regex(@"<(/?)(\w+)([^>]*)>|([^<]+)");

        /// <summary>Backs Html.</summary>
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(
            nameof(Html), typeof(string), typeof(LabelHtmlSimple), propertyChanged: Rebuild);

        /// <summary>Backs LinkCommand.</summary>
        public static readonly BindableProperty LinkCommandProperty = BindableProperty.Create(
            nameof(LinkCommand), typeof(ICommand), typeof(LabelHtmlSimple), propertyChanged: Rebuild);

        /// <summary>Backs LinkCommandParameter.</summary>
        public static readonly BindableProperty LinkCommandParameterProperty = BindableProperty.Create(
            nameof(LinkCommandParameter), typeof(object), typeof(LabelHtmlSimple), propertyChanged: Rebuild);

        /// <summary>Backs BaseSpanStyle.</summary>
        public static readonly BindableProperty BaseSpanStyleProperty = BindableProperty.Create(
            nameof(BaseSpanStyle), typeof(Style), typeof(LabelHtmlSimple), propertyChanged: Rebuild);

        /// <summary>Backs StyleIdentifier.</summary>
        public static readonly BindableProperty StyleIdentifierProperty = BindableProperty.Create(
            nameof(StyleIdentifier), typeof(string), typeof(LabelHtmlSimple), propertyChanged: Rebuild);

        /// <summary>The HTML shown.</summary>
        public string Html
        {
            get => (string)GetValue(HtmlProperty);
            set => SetValue(HtmlProperty, value);
        }

        /// <summary>Run when a link is tapped.</summary>
        public ICommand LinkCommand
        {
            get => (ICommand)GetValue(LinkCommandProperty);
            set => SetValue(LinkCommandProperty, value);
        }

        /// <summary>Passed to LinkCommand in the tapped link's <see cref="LinkData"/>.</summary>
        public object LinkCommandParameter
        {
            get => GetValue(LinkCommandParameterProperty);
            set => SetValue(LinkCommandParameterProperty, value);
        }

        /// <summary>The style of every span.</summary>
        public Style BaseSpanStyle
        {
            get => (Style)GetValue(BaseSpanStyleProperty);
            set => SetValue(BaseSpanStyleProperty, value);
        }

        /// <summary>The prefix of the resource styles of tagged spans.</summary>
        public string StyleIdentifier
        {
            get => (string)GetValue(StyleIdentifierProperty);
            set => SetValue(StyleIdentifierProperty, value);
        }

        /// <summary>
        /// Any property change reparses Html from scratch. Spans copy LinkCommand and
        /// LinkCommandParameter when they are built, so this rebuild is how they take new values.
        /// </summary>
        private static void Rebuild(BindableObject bindable, object oldValue, object newValue)
        {
            var label = (LabelHtmlSimple)bindable;
            label.FormattedText = label.Html == null ? null : label.Parse(label.Html);
        }

        private FormattedString Parse(string html)
        {
            var formatted = new FormattedString();
            // Open tag names, outermost first. This is a list so that a closing tag can drop its
            // last match even when tags close out of order.
            var open = new List<string>();
            // Attribute text of each open a, innermost on top. It is pushed and popped together
            // with the a entries of open, so it is non-empty whenever open holds an a.
            var hrefs = new Stack<string>();
            foreach (Match token in _tokens.Matches(html))
            {
                if (token.Groups[4].Success)
                {
                    // For example "Fish &amp; chips" becomes "Fish & chips".
                    formatted.Spans.Add(MakeSpan(WebUtility.HtmlDecode(token.Groups[4].Value), open, hrefs));
                    continue;
                }
                var tag = token.Groups[2].Value.ToLowerInvariant();
                var closing = token.Groups[1].Value == "/";
                // This check comes first, so <br>, <br/> and each </p> give one newline span that
                // carries the formatting still open; an opening <p> adds nothing.
                if (tag == "br" || (tag == "p" && closing))
                {
                    formatted.Spans.Add(MakeSpan("\n", open, hrefs));
                }
                else if (tag == "p")
                {
                }
                else if (closing)
                {
                    // An unmatched closing tag changes nothing. In "<b><i>x</b>y</i>", </b> turns
                    // [b, i] into [i], so y is italic only.
                    var at = open.LastIndexOf(tag);
                    if (at >= 0)
                        open.RemoveAt(at);
                    if (tag == "a" && hrefs.Count > 0)
                        hrefs.Pop();
                }
                else if (!token.Groups[3].Value.TrimEnd().EndsWith("/"))
                {
                    // Self-closing tags are skipped. Any other tag is recorded, even one without
                    // formatting such as span, and it then counts as the innermost tag for
                    // StyleIdentifier.
                    open.Add(tag);
                    if (tag == "a")
                        hrefs.Push(token.Groups[3].Value);
                }
            }
            return formatted;
        }

        private Span MakeSpan(string text, List<string> open, Stack<string> hrefs)
        {
            var span = new Span { Text = text, Style = BaseSpanStyle };
            var attributes = FontAttributes.None;
            if (open.Contains("b") || open.Contains("strong"))
                attributes |= FontAttributes.Bold;
            if (open.Contains("i") || open.Contains("em"))
                attributes |= FontAttributes.Italic;
            // FontAttributes is set only when needed, so spans outside b and i keep the font
            // attributes of BaseSpanStyle; open [b, i] gives Bold | Italic.
            if (attributes != FontAttributes.None)
                span.FontAttributes = attributes;
            if (open.Contains("u") || open.Contains("a"))
                span.TextDecorations = TextDecorations.Underline;
            // The innermost open tag names the resource, and it replaces BaseSpanStyle for this
            // span: StyleIdentifier "Terms" with open [b, a] looks up "Terms_a".
            if (!string.IsNullOrEmpty(StyleIdentifier) && open.Count > 0)
                span.SetDynamicResource(Span.StyleProperty, StyleIdentifier + "_" + open.Last());
            if (open.Contains("a"))
            {
                // Nested links resolve to the innermost one, which is the top of hrefs.
                span.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = LinkCommand,
                    CommandParameter = new LinkData(hrefs.Peek(), LinkCommandParameter)
                });
            }
            return span;
        }
    }
}
