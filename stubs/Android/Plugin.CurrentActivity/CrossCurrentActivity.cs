// Stand-in for Plugin.CurrentActivity's CrossCurrentActivity: the activity in front, set by the activity itself or the host.
namespace Plugin.CurrentActivity
{
    /// <summary>
    /// Keeps track of the activity in front.
    /// </summary>
    public class CrossCurrentActivity
    {
        /// <summary>The shared instance.</summary>
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        /// <summary>The activity in front, or null.</summary>
        public Android.App.Activity Activity { get; set; }
    }
}
