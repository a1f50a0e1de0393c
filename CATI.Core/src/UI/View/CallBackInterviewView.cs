/*
 * A Xamarin.Forms Grid view whose constructor only calls InitializeComponent to build its layout,
 * adding no state or behavior of its own.
 */
using CATI.Core.Platform.Application.Backend;
using CATI.Core.Platform.Application.Backend.Model;
using CATI.Core.Platform.Application.Backend.Service.Abstract;
using GarmeRia.Core.Common.Threading;
using GarmeRia.InversionOfControl.Common;

using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
    public partial class CallBackInterviewView : Grid
    {
        public CallBackInterviewView()
        {
            InitializeComponent();
        }
    }
}
