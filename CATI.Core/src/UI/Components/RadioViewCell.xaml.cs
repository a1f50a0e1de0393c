/*
 * Code-behind for a Grid whose layout comes from compiled XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Components
{
#pragma warning disable CS1591
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioViewCell : Xamarin.Forms.Grid
    {
        public RadioViewCell()
        {
            // Builds the child elements declared in the XAML; named elements are unset until this
            // runs.
            InitializeComponent();
        }
    }
}
