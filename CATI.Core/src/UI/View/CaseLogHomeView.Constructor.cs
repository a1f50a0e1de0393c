/*
 * Gives a Grid-based view, whose layout comes from its XAML compiled at build time, a constructor
 * that does nothing beyond loading that layout.
 */
using System.Timers;
using Autofac;
using CATI.Core.Comm;
using CATI.Core.Comm.Offline;
using CATI.Core.Debugger;
using CATI.Core.Debugger.Serialize;
using CATI.Core.Platform;
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using GarmeRia.Core.Messaging;
using GarmeRia.Core.Platform;
using GarmeRia.Quavivio.Survey.Common;
using GarmeRia.Package.Translator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Extended;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaseLogHomeView : Grid
    {
        public CaseLogHomeView()
        {
            // Builds the children declared in the XAML and assigns its named elements; until this
            // runs, those fields are null.
            InitializeComponent();
        }
    }
}
