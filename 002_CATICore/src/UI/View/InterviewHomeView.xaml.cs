using CATI.Core.AppShell;
using CATI.Core.DI;
using CATI.Core.UI.AccoladeSpecific;
using CATI.Core.UI.Backend;
using CATI.Core.UI.Common.C2;
using CATI.Core.UI.Common.C2.Implementation;
using CATI.Core.UI.Common.NotificationBanner;
using CATI.Core.UI.Common.NotificationBanner.Implementation;
using CATI.Core.UI.Common.NotificationBanner.Notifications;
using CATI.Core.UI.Common.ScrollBar;
using CATI.Core.UI.Menu;
using CATI.Core.UI.Resource;
using CATI.Core.UI.View;
using CATI.Core.UI.ViewModel;
using CATI.Core.UI.ViewModel.ComponentViewModels;
using GarmeRia.UI.PagesWithSubviews.PageViewInterfaces;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Globals = CATI.Core.UI.Globals;

namespace CATI.Core.UI.View
{
    public partial class InterviewHomeView : ContentView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InterviewHomeView()
        {
            // Builds the layout declared in the matching XAML file and sets up its named elements.
            // Any code added here that touches those elements must come after this call, since
            // they are null before it.
            InitializeComponent();
        }
    }
}
