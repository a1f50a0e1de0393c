using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
    /// <summary>
    /// The view for when entering a quality call.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityCheckInterviewIntroView : Grid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CATI.Core.UI.Pages.CallBack.QualityCheckInterviewIntroView" /> class.
        /// </summary>
        public QualityCheckInterviewIntroView ( )
        {
            // Builds the XAML layout. Its bindings, such as Poll.Title, IntroHtml and both
            // commands, use an outside BindingContext.
            InitializeComponent ();
        }
    }
}
