using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
  public partial class QualityCheckInterviewView : Grid
  {
  }
}
