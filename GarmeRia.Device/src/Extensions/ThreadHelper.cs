using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeRia.Device.Extensions
{
    /// <summary>
    /// Helpful utilities to ensure functions are running on correct threads
    /// </summary>
    public static class ThreadHelper
    {
        /// <summary>
        /// True only on the main thread as reported by Xamarin.Essentials.
        /// </summary>
        public static bool OnUiThread => MainThread.IsMainThread;

        /// <summary>
        /// The managed id of the thread this is called on.
        /// </summary>
        public static int GetThreadId()
        {
            return Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// Function to force on UI thread
        /// </summary>
        /// <param name="function"></param>
        public static void ForceOnUiThread( Action function )
        {
            // Always queued, even when already on the UI thread, so the action runs later rather
            // than inline.
            Xamarin.Forms.Device.BeginInvokeOnMainThread( function );
        }

        /// <summary>
        /// Run if NOT on UI thread otherwise, start a new background thread
        /// </summary>
        /// <param name="function">Function to trigger</param>
        public static void RunOffUiThread(Action function)
        {
            // Off the UI thread the action runs inline and synchronously on the caller's thread.
            if ( !OnUiThread )
            {
                function();
                return;
            }

            // Fire and forget: exceptions in the action surface in the unobserved task, not to the
            // caller.
            RunOnNewBackgroundThread( function );
        }

        /// <summary>
        /// Force newf function on UI thread, if we are on the UI thread
        /// functions we just run/start the function, nothing fancy happens
        /// 
        /// If not currently on a UI thread, the function will start one and run
        /// on the UI thread.
        /// </summary>
        /// <param name="function">Function to run/start on UI thread</param>
        public static void RunOnUiThread( Action function )
        {
            // On the UI thread the action runs immediately; otherwise it is queued and this
            // returns before it runs.
            if ( OnUiThread )
            {
                function();
                return;
            }

            ForceOnUiThread( function );
        }

        /// <summary>
        /// Starts a new background thread, use with caution.
        /// </summary>
        /// <param name="function"></param>
        public static void RunOnNewBackgroundThread(Action function)
        {            
            // Runs on the thread pool; the task is not returned, so completion cannot be awaited.
            Task.Run(function);
        }
    }
}
