using System;
using CATI.Tests.Support;

namespace CATI.Tests.Tasks
{
    /// <summary>
    /// What the interviewer does from the app's start to the task list: logs in as
    /// amina@example.org and answers the permissions prompt that follows the first load.
    /// </summary>
    public static class SignIn
    {
        /// <summary>How long a screen may take to show.</summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>Logs in and returns the task list's screen.</summary>
        public static string ToTasks(DeviceHost host)
        {
            host.WaitFor("Register Now", TimeSpan.FromSeconds(60));
            host.Type("Username (e.g. user@mail.com)", "amina@example.org");
            host.Tap("Login");
            host.WaitFor("Enter password", Wait);
            host.Type("Password", "amina-pass-1");
            host.Tap("Continue");
            host.WaitFor("Not now", Wait);
            host.Tap("Continue");
            host.WaitFor("Open settings", Wait);
            host.Tap("Open settings");
            return host.WaitFor("Household Radio Listening", Wait);
        }
    }
}
