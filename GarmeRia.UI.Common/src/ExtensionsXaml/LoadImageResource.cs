using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeRia.UI.Common.ExtensionsXaml
{
    /// <summary>
    /// An image from an embedded resource, named in full by Source (for example
    /// "CATI.Core.Resources.Embeded.scroll_background.png"), found in whichever loaded assembly
    /// holds it.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class LoadImageResource : IMarkupExtension<ImageSource>
    {
        /// <summary>
        /// The full name of the embedded resource.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// The image, or null when Source is not set.
        /// </summary>
        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(Source));
            return ImageSource.FromResource(Source, assembly ?? typeof(LoadImageResource).Assembly);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
