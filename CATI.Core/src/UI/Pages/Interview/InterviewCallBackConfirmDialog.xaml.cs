/*
 * Code-behind for a DialogCatiBase dialog whose layout is compiled from XAML.
 */
using CATI.Core.UI.Pages.Shared;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Interview
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class InterviewCallBackConfirmDialog : DialogCatiBase
  {
    public InterviewCallBackConfirmDialog()
    {
      // Loads the XAML-declared elements, which are null until this runs.
      InitializeComponent();
    }
  }
}
