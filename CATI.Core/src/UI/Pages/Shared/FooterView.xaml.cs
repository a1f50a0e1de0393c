/*
 * Lays out the footer's icon grid when a FooterViewModel is bound, hiding some columns and sharing
 * the page width evenly among the icon columns that remain visible.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.Resources.Fonts.CATI;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FooterView : ContentView
    {
        public FooterView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var footerViewModel = BindingContext as FooterViewModel;

            if (footerViewModel != null)
            {
                // The grid is assumed to hold six icon columns; the count drops by one for each
                // column collapsed to zero width.
                var numOfIcons = 6;
                IconGrid.ColumnDefinitions[3].Width = 0;
                numOfIcons--;

                if (!footerViewModel.ShowBilling)
                {
                    IconGrid.ColumnDefinitions[4].Width = 0;
                    numOfIcons--;
                }

                // Example: a 390-wide page leaves 360, giving 72 per icon with billing shown (five
                // icons) or 90 without (four).
                var screenWidth = Application.Current.MainPage.Width - 30;
                screenWidth = screenWidth / numOfIcons;

                foreach (var item in IconGrid.ColumnDefinitions)
                {
                    // Zero-width columns are skipped so hidden icons stay collapsed.
                    if (item.Width.Value != 0)
                    {
                        item.Width = screenWidth;
                    }
                }
            }
        }
    }
}
