/*
 * Builds a fresh launcher folder for each test and drives the headless window through it. The
 * constructor lays out the folders, then points the working directory, environment variables and
 * PATH at that folder and at servers started from stubs/serve.py, which are kept for the whole
 * run. Install or WriteVersion prepares data and game files before Open creates and shows the
 * window. Find, Text, Action and StatusColor read controls by name, and Click raises click events.
 * Wait pumps the UI dispatcher until a condition holds, so every check runs on the test thread
 * with no real input.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(CyriBex.Tests.Launcher))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyriBex.Tests
{
    /// <summary>
    /// A temporary folder laid out as the launcher expects (launcher/ as the working directory,
    /// data/, game/ and updater/ beside it), with the stand-ins of stubs/ reached through the
    /// launcher's own settings.
    /// </summary>
    class Launcher
    {
        /// <summary>
        /// Found once per run by walking up from the test binaries' folder; every path into stubs/
        /// is built from it.
        /// </summary>
        public static readonly string Repo = FindRepo(AppContext.BaseDirectory);
        /// <summary>
        /// One server process per value of the Online flag, started on first use and reused by
        /// every later Launcher; each entry holds the words of that server's first output line.
        /// </summary>
        private static readonly Dictionary<bool, string[]> Servers = new();

        public string Root;
        public MainWindow Window;

        /// <summary>
        /// Named by the AvaloniaTestApplication attribute above; runs App on the headless platform,
        /// so windows need no display.
        /// </summary>
        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }

        public Launcher(bool Online = true)
        {
            // A new GUID for each instance gives each test an empty root, so Install and the
            // copies below never meet files from an earlier test.
            Root = Path.Combine(Path.GetTempPath(), "cyribex-tests", Guid.NewGuid().ToString("N"));
            foreach (string Folder in new[] { "launcher", "data", "game", "updater" })
            {
                Directory.CreateDirectory(Path.Combine(Root, Folder));
            }
            File.Copy(Path.Combine(Repo, "stubs/updater/Launcher-Updater.exe"), Path.Combine(Root, "updater/Launcher-Updater.exe"));
            // The launcher resolves its files from the working directory, as FileManager's
            // ../data/version.json and ../ plus the game path show, so launcher/ makes them land
            // inside this root. The directory is process-wide, which is one reason tests run one
            // at a time.
            Directory.SetCurrentDirectory(Path.Combine(Root, "launcher"));

            // The server prints one line of space-separated fields; field 1 is used as the S3
            // endpoint and field 3 as the status address, so the line needs at least four fields.
            string[] Urls = StartServers(Online);
            // The AWS SDK reads AWS_ENDPOINT_URL_S3, which sends the launcher's S3 calls to the
            // local server.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", Urls[1]);
            Environment.SetEnvironmentVariable("CYRIBEX_STATUS_URL", Urls[3]);
            Environment.SetEnvironmentVariable("CYRIBEX_STUB_LOG", Path.Combine(Root, "stubs.log"));
            string Bin = Path.Combine(Repo, "stubs/bin");
            // Checked first so that repeated constructions in one run add the folder to PATH once,
            // not once per test; ':' is the Unix path separator.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(Bin))
            {
                Environment.SetEnvironmentVariable("PATH", Bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            }
        }

        /// <summary>
        /// Copies the production game files into game/ and records the installed versions.
        /// </summary>
        public void Install(string LauncherVersion, string GameVersion)
        {
            string Source = Path.Combine(Repo, "stubs/s3/prod-calvalia-game");
            foreach (string FilePath in Directory.GetFiles(Source, "*", SearchOption.AllDirectories))
            {
                string Target = Path.Combine(Root, "game", Path.GetRelativePath(Source, FilePath));
                Directory.CreateDirectory(Path.GetDirectoryName(Target));
                // File.Copy throws when the target exists, so Install can run only once per
                // Launcher.
                File.Copy(FilePath, Target);
            }
            WriteVersion(LauncherVersion, GameVersion);
        }

        public void WriteVersion(string LauncherVersion, string GameVersion)
        {
            // Tests pass an empty GameVersion to describe a launcher that has no game installed.
            File.WriteAllText(Path.Combine(Root, "data/version.json"), "{\"launcher_version\":\"" + LauncherVersion + "\",\"game_version\":\"" + GameVersion + "\"}");
        }

        /// <summary>
        /// Opens the window and waits until the server status and the action state are shown.
        /// </summary>
        public MainWindow Open()
        {
            Window = new MainWindow();
            Window.Show();
            // Waits first for the status circle to leave gray, then for the action button to
            // appear, so callers can read both right after Open returns.
            Wait(() => StatusColor() != Colors.Gray);
            Wait(() => Find<Button>("PlayButton").IsVisible);
            return Window;
        }

        public T Find<T>(string Name) where T : Control
        {
            return Window.FindControl<T>(Name);
        }

        public string Text(string Name)
        {
            return Find<TextBlock>(Name).Text;
        }

        public Color StatusColor()
        {
            // Throws if the fill is not a solid-colour brush.
            return ((ISolidColorBrush)Find<Avalonia.Controls.Shapes.Ellipse>("OnlineStatusCircle").Fill).Color;
        }

        public string Action()
        {
            return Find<Button>("PlayButton").Content.ToString();
        }

        public static void Click(Button Button)
        {
            // Raises the routed click event directly, so the button's handlers run with no pointer
            // input.
            Button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// The lines the stand-ins recorded: the browser's URLs, the updater's and the game's runs.
        /// </summary>
        public string Log()
        {
            string LogPath = Path.Combine(Root, "stubs.log");
            // Empty before any program has written, so a Contains check inside Wait keeps polling
            // instead of throwing.
            return File.Exists(LogPath) ? File.ReadAllText(LogPath) : "";
        }

        /// <summary>
        /// Runs the UI thread's jobs and timers until Condition holds, for at most 30 seconds.
        /// </summary>
        public static void Wait(Func<bool> Condition)
        {
            Stopwatch Watch = Stopwatch.StartNew();
            while (true)
            {
                // RunJobs runs what is queued now; MainLoop below then lets timers and awaited
                // work advance for up to 20 ms before the condition is checked again.
                Dispatcher.UIThread.RunJobs();
                if (Condition())
                {
                    return;
                }
                Assert.True(Watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                using CancellationTokenSource Pause = new(20);
                Dispatcher.UIThread.MainLoop(Pause.Token);
            }
        }

        /// <summary>
        /// An address on this machine where nothing listens.
        /// </summary>
        public static string ClosedUrl()
        {
            // Port 0 makes the system pick a free port; stopping the listener leaves it closed, so
            // connections there are refused unless something else takes the port meanwhile.
            TcpListener Listener = new(IPAddress.Loopback, 0);
            Listener.Start();
            int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            Listener.Stop();
            return "http://127.0.0.1:" + Port;
        }

        private static string[] StartServers(bool Online)
        {
            if (!Servers.ContainsKey(Online))
            {
                // Needs python3 on PATH; an offline server gets the extra --offline argument.
                Process Server = Process.Start(new ProcessStartInfo("python3", Path.Combine(Repo, "stubs/serve.py") + " 0 0" + (Online ? "" : " --offline"))
                {
                    RedirectStandardOutput = true
                });
                // The server outlives every Launcher, so it is killed only when the test process
                // exits.
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => Server.Kill();
                // Blocks until the server prints its first line.
                Servers[Online] = Server.StandardOutput.ReadLine().Split(' ');
            }
            return Servers[Online];
        }

        private static string FindRepo(string Folder)
        {
            // TrimEnd matters: BaseDirectory ends in '/', and GetDirectoryName of "/a/b/" gives
            // "/a/b", so without it the first step would not move up.
            return Directory.Exists(Path.Combine(Folder, "stubs")) ? Folder : FindRepo(Path.GetDirectoryName(Folder.TrimEnd('/')));
        }
    }
}
