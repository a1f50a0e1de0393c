using Xamarin.Forms;

namespace CATI.Core.UI.View
{
    public partial class ProfileInfoLanguagesView : ContentView
    {
    }
}
