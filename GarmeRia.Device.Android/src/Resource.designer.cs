namespace GarmeRia.Device.Android
{
	public partial class Resource
	{
		public partial class Xml
		{
			
			public static int image_share_filepaths = 2131755008;
			
			public static int standalone_badge = 2131755009;
			
			public static int standalone_badge_gravity_bottom_end = 2131755010;
			
			public static int standalone_badge_gravity_bottom_start = 2131755011;
			
			public static int standalone_badge_gravity_top_start = 2131755012;
			
			public static int standalone_badge_offset = 2131755013;
			
			public static int xamarin_essentials_fileprovider_file_paths = 2131755014;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml()
			{
			}
		}
		
		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}
	}
}
