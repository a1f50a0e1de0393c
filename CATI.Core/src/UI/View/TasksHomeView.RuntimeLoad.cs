/*
 * Builds the grid view at runtime by loading its XAML markup into this instance, then keeps a
 * reference to the named inner grid.
 */
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace CATI.Core.UI.View {
    public partial class TasksHomeView : Grid {
        public TasksHomeView() {
            InitializeComponent();
        }

        private void InitializeComponent() {
            __InitComponentRuntime();
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Grid HomeViewCurrent;

        private void __InitComponentRuntime() {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::CATI.Core.UI.View.TasksHomeView));
            // This lookup must come after LoadFromXaml, because the named element only exists once
            // the markup is loaded. Before that, the field stays null.
            HomeViewCurrent = this.FindByName<Xamarin.Forms.Grid>("HomeViewCurrent");
        }
    }
}
