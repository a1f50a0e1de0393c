#pragma warning disable 1591

namespace GarmeRia.Mobile.Web.Android
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource
	{
		public partial class Style
		{
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
