using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Login
{
	public partial class RoleSelector : Grid
	{
	}
}
