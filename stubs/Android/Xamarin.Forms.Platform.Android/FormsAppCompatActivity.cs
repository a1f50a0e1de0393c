// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: holds the Forms application and sends it start, sleep and resume as the activity starts and stops, and back presses.
namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The activity that hosts a Xamarin.Forms application.
    /// </summary>
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        private bool _started;

        /// <summary>Layout of the tab bar.</summary>
        public static int TabLayoutResource { get; set; }

        /// <summary>Layout of the toolbar.</summary>
        public static int ToolbarResource { get; set; }

        /// <summary>The application shown.</summary>
        public Application Application { get; private set; }

        /// <summary>Makes the application the current one.</summary>
        protected void LoadApplication(Application application)
        {
            Application = application;
            Application.SetCurrentApplication(application);
        }

        /// <summary>Sends start the first time, resume after.</summary>
        protected override void OnStart()
        {
            base.OnStart();
            if (Application == null)
            {
                return;
            }

            if (_started)
            {
                Application.SendResume();
            }
            else
            {
                Application.SendStart();
                _started = true;
            }
        }

        /// <summary>Gives the back press to the application's page first; the activity finishes when the page does not handle it.</summary>
        public override void OnBackPressed()
        {
            if (Application?.MainPage?.SendBackButtonPressed() == true)
            {
                return;
            }

            base.OnBackPressed();
        }

        /// <summary>Sends sleep.</summary>
        protected override void OnStop()
        {
            base.OnStop();
            Application?.SendSleep();
        }
    }
}
