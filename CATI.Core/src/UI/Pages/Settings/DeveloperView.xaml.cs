/*
 * Grid-based developer settings view that loads its XAML, sets the extra-polls item template, and
 * passes endpoint selection changes to a bound DeveloperViewModel.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Settings
{
    public partial class DeveloperView : Grid
    {
        public DeveloperView()
        {
            // Must run first so that ExtraPollsList and PollItemTemplate are loaded before the
            // template is set.
            InitializeComponent();
            // Each extra poll id is shown with its Remove button.
            BindableLayout.SetItemTemplate(ExtraPollsList, PollItemTemplate);
        }
        
        
        public void OnSelectedEndpoint(object sender, EventArgs e)
        {
            // Selection is ignored while the binding context is null or another type.
            if (BindingContext is DeveloperViewModel vm)
                vm.EndPointChanged();
        }
    }
}
