using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CATI.Tests.Support;

namespace CATI.Tests.Tasks
{
    /// <summary>
    /// What the interviewer does from the app's start to the task list: logs in as
    /// amina@example.org and answers the dialogs that follow the first load.
    /// </summary>
    public static class SignIn
    {
        /// <summary>How long a screen may take to show.</summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A new device data folder whose app has saved the given debug settings (the key-value table of
        /// files/Cati.db, where the app keeps CatiDebugSettings); the caller deletes it.
        /// </summary>
        public static string FolderWithDebugSettings(string settings)
        {
            var folder = Directory.CreateTempSubdirectory("device-").FullName;
            using var db = new SQLite.SQLiteConnection(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "files")).FullName, "Cati.db"));
            db.Execute("create table key_value (key varchar primary key not null, value varchar)");
            db.Execute("insert into key_value values ('CatiDebugSettings', ?)", settings);
            return folder;
        }

        /// <summary>From the login page, amina's email and password.</summary>
        public static void LogIn(DeviceHost host)
        {
            host.WaitFor("Register Now", TimeSpan.FromSeconds(60));
            host.Type("Username (e.g. user@mail.com)", "amina@example.org");
            host.Tap("Login");
            host.WaitFor("Enter password", Wait);
            host.Type("Password", "amina-pass-1");
            host.Tap("Continue");
        }

        /// <summary>
        /// Logs in and returns the task list's screen once no dialog is left: the warning about the
        /// saved debug settings (the server's address is one) is kept, the permissions are granted
        /// and the accessibility settings opened when asked.
        /// </summary>
        public static string ToTasks(DeviceHost host)
        {
            LogIn(host);
            var watch = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (true)
            {
                var screen = host.WaitFor("== TasksPage ==", Wait);
                if (screen.Contains("reset the debug flags?"))
                {
                    host.Tap("No");
                }
                else if (screen.Contains("[ Not now ]"))
                {
                    host.Tap("Continue");
                }
                else if (screen.Contains("[ Open settings ]"))
                {
                    host.Tap("Open settings");
                }
                else if (!screen.Contains("Household Radio Listening"))
                {
                    quiet.Restart();
                }
                else if (quiet.Elapsed > TimeSpan.FromSeconds(1.5))
                {
                    // The list has shown with no dialog for a while: the first load is over.
                    return screen;
                }

                if (screen.Contains("[ No ]") || screen.Contains("[ Not now ]") || screen.Contains("[ Open settings ]"))
                {
                    quiet.Restart();
                }

                if (watch.Elapsed > Wait)
                {
                    throw new TimeoutException("The task list did not settle. It shows:" + Environment.NewLine + screen);
                }

                Thread.Sleep(200);
            }
        }
    }
}
