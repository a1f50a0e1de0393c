using Android.Util;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
	/// <summary>
	/// Calls the Helpers.XCT initialization method.
	/// </summary>
	internal sealed class XCTInitCaller
	{
		/// <summary>
		/// Calls XCT.Init so the toolkit library loads and registers before its controls are used.
		/// </summary>
		public void CallInit()
		{
			XCT.Init();
		}

	}
}
