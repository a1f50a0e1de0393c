/*
 * Code-behind for a XAML dialog derived from DialogCatiBase; its only logic is building the
 * declared layout when constructed.
 */
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewCallBackConfirmDialog : DialogCatiBase
    {
        #region Constructor
        public InterviewCallBackConfirmDialog()
        {
            // Builds the controls from the matching XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
        #endregion
    }
}
