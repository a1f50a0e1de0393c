/*
 * Grid-based view whose constructor builds its layout through InitializeComponent.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CaseLog
{
    public partial class CaseLogDetailsView : Grid
    {
        public CaseLogDetailsView()
        {
            InitializeComponent();
        }
    }
}
