// Stand-in for Xamarin.Essentials.Clipboard: the clipboard text is a static property the host can read and set.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The device clipboard.
    /// </summary>
    public static class Clipboard
    {
        /// <summary>The clipboard text, or null.</summary>
        public static string Text { get; set; }

        /// <summary>Reads the text.</summary>
        public static Task<string> GetTextAsync()
        {
            return Task.FromResult(Text);
        }

        /// <summary>Writes the text.</summary>
        public static Task SetTextAsync(string text)
        {
            Text = text;
            return Task.CompletedTask;
        }
    }
}
