/*
 * A Grid view whose layout comes from XAML, compiled at build time, loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallBacksInterviewsGroupedView : Grid
    {
        public CallBacksInterviewsGroupedView()
        {
            // Creates the XAML-declared children; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
