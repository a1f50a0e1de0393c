using System.Text.RegularExpressions;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// What a tapped link of a <see cref="LabelHtmlSimple"/> passes to its LinkCommand: the
    /// attributes of the link tag and the label's LinkCommandParameter.
    /// </summary>
    public class LinkData
    {
        private readonly string _attributes;

        /// <summary>
        /// Creates the data of one link from the attribute text of its tag.
        /// </summary>
        public LinkData(string attributes, object linkCommandParameter)
        {
            _attributes = attributes ?? string.Empty;
            LinkCommandParameter = linkCommandParameter;
        }

        /// <summary>
        /// The LinkCommandParameter of the label the link is in.
        /// </summary>
        public object LinkCommandParameter { get; }

        /// <summary>
        /// The value of the named attribute of the link tag, or null when the tag has none.
        /// </summary>
        public string GetAttributeValue(string name)
        {
            var match = Regex.Match(_attributes, Regex.Escape(name) + @"\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
