/*
 * Grid-derived view whose contents come from its paired XAML markup.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Tasks
{
    public partial class TasksHomeView : Grid
    {
        public TasksHomeView()
        {
            // Loads the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
