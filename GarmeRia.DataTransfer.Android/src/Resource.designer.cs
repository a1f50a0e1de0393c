#pragma warning disable 1591

namespace GarmeRia.DataTransfer.Android {
	
	
	/// <summary>
	///  This Resource class uses the Android Asset Packaging Tool (aapt), to reference the UI and media artifacts that you include in your project.
	/// </summary>
	public partial class Resource {
		
		public partial class Style {
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
