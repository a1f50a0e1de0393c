/*
 * Gives a XAML-defined content view, compiled ahead of time, a constructor that builds its visual
 * tree.
 */
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSetPasswordView : Xamarin.Forms.ContentView
    {
        public LoginSetPasswordView()
        {
            // Named XAML elements stay null until this generated call runs.
            InitializeComponent();
        }
    }
}
