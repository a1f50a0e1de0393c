// Stand-in for Xamarin.Essentials.ShareTextRequest.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Text to share.
    /// </summary>
    public class ShareTextRequest
    {
        /// <summary>Chooser title.</summary>
        public string Title { get; set; }
        /// <summary>Subject.</summary>
        public string Subject { get; set; }
        /// <summary>Text.</summary>
        public string Text { get; set; }
        /// <summary>Link.</summary>
        public string Uri { get; set; }
    }
}
