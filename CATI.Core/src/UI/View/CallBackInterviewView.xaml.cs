/*
 * A Grid-based view whose constructor only calls InitializeComponent, so all of its content comes
 * from that one call.
 */
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using GarmeRia.Package.Translator;
using System;
using Xamarin.Forms.Xaml;
using GarmeRia.Mobile.Web;
using Xamarin.Forms;
using CATI.Core.UI.Components;
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.View;

namespace CATI.Core.UI.View
{
    public partial class CallBackInterviewView: Grid
    {
        public CallBackInterviewView()
        {
            InitializeComponent();
        }
    }
}
