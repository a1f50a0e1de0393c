// Stand-in for Xamarin.Essentials.MainThread: the main thread is the one running Android's main looper.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Facts about the main thread.
    /// </summary>
    public static class MainThread
    {
        /// <summary>Whether the caller runs on the main thread.</summary>
        public static bool IsMainThread => Android.OS.Looper.MyLooper() != null && Android.OS.Looper.MyLooper() == Android.OS.Looper.MainLooper;
    }
}
