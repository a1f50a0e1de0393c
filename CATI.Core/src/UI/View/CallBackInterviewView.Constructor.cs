/*
 * Builds a Xamarin.Forms Grid view whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    public partial class CallBackInterviewView : Grid
    {
        /// <summary>
        /// Named XAML elements are null until InitializeComponent runs.
        /// </summary>
        public CallBackInterviewView()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
