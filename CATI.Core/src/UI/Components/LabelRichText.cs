using Xamarin.Forms;

namespace CATI.Core.UI.Components
{
    /// <summary>
    /// A label whose text may carry simple markup (bold, line breaks), shown as rich text.
    /// </summary>
    public class LabelRichText : Label
    {
        /// <summary>
        /// Shows the text as HTML.
        /// </summary>
        public LabelRichText()
        {
            TextType = TextType.Html;
        }
    }
}
