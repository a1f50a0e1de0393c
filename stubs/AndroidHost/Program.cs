// Stand-in for the Android device: the console program that starts the app as Android does and lets a person, or a script on standard input, use its screen.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace AndroidHost
{
    /// <summary>
    /// Starts the app with its endpoints, storage, network and location from the command line, prints
    /// its screen whenever it changes, and runs the commands read from standard input.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: AndroidHost [--rest <url>] [--grpc <url>] [--data <folder>] [--offline] [--location <lat>,<lon>] [--accessibility <service>]" + "\n" +
            "commands: screen | tap <text> | type <field> <text> | back | net on|off | wait <ms> | quit" + "\n" +
            "(a field or text of several words goes in double quotes)";

        private static readonly object _output = new object();
        private static string _shown;

        /// <summary>
        /// Starts the app of CATI.Droid.
        /// </summary>
        public static int Main(string[] args)
        {
            return Run(args, AndroidDevice.AppAssembly);
        }

        /// <summary>
        /// Starts the launcher activity of the given assembly and runs the commands until quit or the
        /// end of the input; returns the exit code.
        /// </summary>
        public static int Run(string[] args, string appAssembly)
        {
            string rest = null, grpc = null, data = null, location = null, accessibility = null;
            var offline = false;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--rest" when i + 1 < args.Length:
                        rest = args[++i];
                        break;
                    case "--grpc" when i + 1 < args.Length:
                        grpc = args[++i];
                        break;
                    case "--data" when i + 1 < args.Length:
                        data = args[++i];
                        break;
                    case "--location" when i + 1 < args.Length:
                        location = args[++i];
                        break;
                    case "--accessibility" when i + 1 < args.Length:
                        accessibility = args[++i];
                        break;
                    case "--offline":
                        offline = true;
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            // Without --data the storage is a new temporary folder, deleted when the program ends,
            // so unlike on an Android device the app starts each run with no files, settings or
            // database from before.
            var folder = data ?? Path.Combine(Path.GetTempPath(), "androidhost-" + Guid.NewGuid().ToString("N"));
            var device = new AndroidDevice(folder);
            device.SetEndpoints(rest, grpc);
            device.SetOnline(!offline);
            if (accessibility != null)
            {
                // The user's switch in Settings > Accessibility: the services turned on.
                Android.Provider.Settings.Secure.Values[Android.Provider.Settings.Secure.EnabledAccessibilityServices] = accessibility;
            }
            var position = location?.Split(',');
            device.SetLocation(
                position == null ? (double?)null : double.Parse(position[0], CultureInfo.InvariantCulture),
                position == null ? (double?)null : double.Parse(position[1], CultureInfo.InvariantCulture));
            try
            {
                device.Start(appAssembly);
            }
            catch (InvalidOperationException e)
            {
                Console.Error.WriteLine(e.Message);
                if (data == null)
                {
                    Directory.Delete(folder, true);
                }

                return 1;
            }

            // The screen is printed by polling its text every 300 ms, rather than on each redraw
            // as on a device, and a poll skips its turn while a command holds the output lock.
            using (new Timer(_ => Show(device, false), null, 300, 300))
            {
                Show(device, true);
                RunCommands(device);
            }

            device.Stop();
            if (data == null)
            {
                Directory.Delete(folder, true);
            }

            return 0;
        }

        private static void RunCommands(AndroidDevice device)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                var words = Words(line);
                lock (_output)
                {
                    Console.WriteLine("> " + line);
                }

                if (words[0] == "quit")
                {
                    return;
                }

                try
                {
                    RunCommand(device, words);
                }
                catch (Exception e)
                {
                    lock (_output)
                    {
                        Console.WriteLine(e is InvalidOperationException || e is FormatException ? e.Message : "The app failed: " + e);
                    }
                }

                // The activity is checked after each command because a back press can finish it;
                // the host then stops reading commands, where Android would return to the home
                // screen.
                if (device.Activity.IsFinishing)
                {
                    Console.WriteLine("The app finished.");
                    return;
                }

                Show(device, true);
            }
        }

        private static void RunCommand(AndroidDevice device, string[] words)
        {
            switch (words[0])
            {
                case "screen":
                    break;
                case "tap" when words.Length == 2:
                    device.Run(() => Screen.Tap(device.Page, words[1]));
                    break;
                case "type" when words.Length == 3:
                    device.Run(() => Screen.Type(device.Page, words[1], words[2]));
                    break;
                case "back":
                    device.Back();
                    break;
                case "net" when words.Length == 2 && (words[1] == "on" || words[1] == "off"):
                    device.Run(() => device.SetOnline(words[1] == "on"));
                    break;
                case "wait" when words.Length == 2:
                    Thread.Sleep(int.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                default:
                    throw new InvalidOperationException(Usage);
            }
        }

        /// <summary>
        /// The command word, then for tap its text, for type the field and the text: a first argument
        /// in double quotes may hold spaces, the last takes the rest of the line.
        /// </summary>
        private static string[] Words(string line)
        {
            var space = line.IndexOf(' ');
            if (space < 0)
            {
                return new[] { line };
            }

            var command = line.Substring(0, space);
            var rest = line.Substring(space + 1).Trim();
            if (command != "type")
            {
                return new[] { command, rest.Trim('"') };
            }

            var end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
            if (end < 0)
            {
                return new[] { command, rest };
            }

            return new[] { command, rest.Substring(0, end).Trim('"'), rest.Substring(end + 1).Trim().Trim('"') };
        }

        private static void Show(AndroidDevice device, bool always)
        {
            if (!Monitor.TryEnter(_output, always ? Timeout.Infinite : 0))
            {
                return;
            }

            try
            {
                if (device.Activity.IsFinishing)
                {
                    return;
                }

                var text = device.ScreenText();
                if (always || text != _shown)
                {
                    Console.WriteLine(text);
                    Console.WriteLine();
                    _shown = text;
                }
            }
            finally
            {
                Monitor.Exit(_output);
            }
        }
    }
}
