/*
 * Code-behind for a XAML-defined content view; its constructor only loads the markup declared for
 * this partial class.
 */
using CATI.Core.UI.View;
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
            // Builds the controls declared in the matching XAML, so named elements are null until
            // this call returns.
            InitializeComponent();
        }
    }
}
