#pragma warning disable 1591

namespace CATI.Droid {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.0.0.73")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Drawable {
            public const int ic_baseline_expand_more_24 = 2131230720;
            public const int iconnotification = 2131230721;
        }

        public partial class Layout {
            public const int Tabbar = 2131492864;
            public const int Toolbar = 2131492865;
        }
    }
}
#pragma warning restore 1591
