/*
 * Checks the launcher end to end, one scenario per test. Each test builds a new Launcher folder
 * and arranges version.json and game files before the window exists. It then opens the window,
 * clicks buttons or changes the environment list, and waits on visible text, on version.json, on
 * game files or on the log the stub programs write. Any environment variable that a test overrides
 * is set after the Launcher constructor, which sets it too, and before the window is created.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CyriBex.Tests
{
    public class LauncherTests
    {
        [AvaloniaFact]
        public void StartLoadsConfigNewsStatusAndCarousel()
        {
            // No version file is written, so the launcher reports it missing and offers a launcher
            // update.
            Launcher Launcher = new();
            Launcher.Open();

            Assert.Equal("Missing version file", Launcher.Text("MainMessage"));
            Assert.Equal("UPDATE LAUNCHER", Launcher.Action());
            Assert.Equal("Server Online", Launcher.Text("OnlineStatus"));
            Assert.Equal(Colors.Green, Launcher.StatusColor());

            UpdateItem First = Launcher.Find<UpdateItem>("Update1");
            Assert.Equal("Calvalia 3.0.0 is live!", First.FindControl<TextBlock>("Text").Text);
            // The third news slot's text is hidden and the fifth carousel image stays empty, so
            // only two news entries and four slides are expected from the stub data.
            Assert.Equal(0, Launcher.Find<UpdateItem>("Update3").FindControl<TextBlock>("Text").Opacity);
            Assert.All(new[] { "Car1", "Car2", "Car3", "Car4" }, Name => Assert.NotNull(Launcher.Find<Image>(Name).Source));
            Assert.Null(Launcher.Find<Image>("Car5").Source);
        }

        [AvaloniaFact]
        public void UnreachableConfigShowsFailureInsteadOfPlay()
        {
            Launcher Launcher = new();
            // Must follow the constructor, which sets this variable itself, and come before the
            // window is created, so that the window's loading reaches a closed port.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", Launcher.ClosedUrl());
            // Open is not used here because it waits for the action button to appear, and in this
            // case it stays hidden.
            Launcher.Window = new MainWindow();
            Launcher.Window.Show();

            Launcher.Wait(() => Launcher.Text("MainMessage") == "Unable to Load the Launcher");
            Launcher.Wait(() => !Launcher.Find<Button>("PlayButton").IsVisible);
        }

        /// <summary>
        /// A status of "false", and a status server that cannot be reached.
        /// </summary>
        [AvaloniaTheory]
        [InlineData(false)]
        [InlineData(true)]
        public void OfflineServerShowsServerOffline(bool Unreachable)
        {
            // Online false starts a second server with --offline; because servers are cached per
            // flag, online and offline servers run side by side.
            Launcher Launcher = new(Online: false);
            if (Unreachable)
            {
                Environment.SetEnvironmentVariable("CYRIBEX_STATUS_URL", Launcher.ClosedUrl());
            }
            Launcher.Open();

            Assert.Equal("Server Offline", Launcher.Text("OnlineStatus"));
            Assert.Equal(Colors.Red, Launcher.StatusColor());
        }

        [AvaloniaFact]
        public void UpdateLauncherWritesVersionAndStartsUpdater()
        {
            Launcher Launcher = new();
            Launcher.Open();

            Launcher.Click(Launcher.Find<Button>("PlayButton"));

            // Read right after the click with no Wait, so the test expects the write to be
            // finished by the time Click returns; the updater's run is then awaited through the
            // log.
            Assert.Contains("\"launcher_version\":\"1.0.0\"", File.ReadAllText(Path.Combine(Launcher.Root, "data/version.json")));
            Launcher.Wait(() => Launcher.Log().Contains("Launcher-Updater.exe ran in " + Path.Combine(Launcher.Root, "updater")));
        }

        [AvaloniaFact]
        public void PlayStartsGame()
        {
            Launcher Launcher = new();
            Launcher.Install("1.0.0", "3.0.0");
            // Sets the execute bits on the copied game file so that it can be started as a
            // program.
            File.SetUnixFileMode(Path.Combine(Launcher.Root, "game/Calvalia.exe"), (UnixFileMode)0b111_101_101);
            Launcher.Open();
            Assert.Equal("PLAY", Launcher.Action());

            Launcher.Click(Launcher.Find<Button>("PlayButton"));

            Launcher.Wait(() => Launcher.Log().Contains("Calvalia.exe ran in " + Path.Combine(Launcher.Root, "game")));
        }

        [AvaloniaFact]
        public void DownloadBringsEveryGameFileAndEndsInPlay()
        {
            Launcher Launcher = new();
            // An empty game version makes the launcher offer DOWNLOAD.
            Launcher.WriteVersion("1.0.0", "");
            Launcher.Open();
            Assert.Equal("DOWNLOAD", Launcher.Action());

            Launcher.Click(Launcher.Find<Button>("PlayButton"));

            // FileManager's finish writes game_version into version.json and then runs
            // CheckVersion, which turns the action back to PLAY. The environment list is enabled
            // only after that, hence the separate wait for it below.
            Launcher.Wait(() => Launcher.Find<Button>("PlayButton").IsVisible && Launcher.Action() == "PLAY");
            Assert.Equal("Game Ready!", Launcher.Text("MainMessage"));
            Assert.Contains("\"game_version\":\"3.0.0\"", File.ReadAllText(Path.Combine(Launcher.Root, "data/version.json")));
            Launcher.Wait(() => Launcher.Find<ComboBox>("Enviroment").IsEnabled);
            string Source = Path.Combine(Launcher.Repo, "stubs/s3/prod-calvalia-game");
            // Every file under the bucket folder must arrive byte for byte at the same relative
            // path under game/.
            Assert.All(Directory.GetFiles(Source, "*", SearchOption.AllDirectories), FilePath =>
                Assert.Equal(File.ReadAllBytes(FilePath), File.ReadAllBytes(Path.Combine(Launcher.Root, "game", Path.GetRelativePath(Source, FilePath)))));
        }

        [AvaloniaFact]
        public void VerifyDownloadsCorruptedFileAgain()
        {
            Launcher Launcher = new();
            Launcher.Install("1.0.0", "3.0.0");
            string Corrupted = Path.Combine(Launcher.Root, "game/data/world.pak");
            byte[] Original = File.ReadAllBytes(Corrupted);
            // Zeros of the same length pass the launcher's length check, so the state still shows
            // PLAY; only Verify's MD5 against the ETag sees the change and downloads the file
            // again.
            File.WriteAllBytes(Corrupted, new byte[Original.Length]);
            Launcher.Open();
            Assert.Equal("PLAY", Launcher.Action());

            Launcher.Click(Launcher.Find<Button>("VerifyButton"));

            Launcher.Wait(() => File.ReadAllBytes(Corrupted).SequenceEqual(Original));
            Launcher.Wait(() => Launcher.Find<Button>("PlayButton").IsVisible && Launcher.Action() == "PLAY");
        }

        [AvaloniaFact]
        public void FailedDownloadShowsFailureAndOffersUpdate()
        {
            Launcher Launcher = new();
            Launcher.WriteVersion("1.0.0", "");
            // A folder at a file's path makes File.Exists false, so the file is queued, but
            // writing it fails; DownloadFiles' catch then shows Download Failed and sets the
            // UPDATE state.
            Directory.CreateDirectory(Path.Combine(Launcher.Root, "game/data/world.pak"));
            Launcher.Open();

            Launcher.Click(Launcher.Find<Button>("PlayButton"));

            Launcher.Wait(() => Launcher.Text("MainMessage") == "Download Failed");
            Launcher.Wait(() => Launcher.Find<Button>("PlayButton").IsVisible && Launcher.Action() == "UPDATE");
        }

        /// <summary>
        /// Each branch of ConfigurationManager.CheckVersion, from the files laid out before the
        /// window is made.
        /// </summary>
        [AvaloniaTheory]
        [InlineData("older launcher", "New Launcher Version!", "UPDATE LAUNCHER")]
        [InlineData("no game", "Game Ready to Download!", "DOWNLOAD")]
        [InlineData("older game", "New Version Available!", "UPDATE")]
        [InlineData("missing file", "Missing Game Files", "UPDATE")]
        [InlineData("other length", "Missing Game Files", "UPDATE")]
        [InlineData("all good", "Game Ready!", "PLAY")]
        public void CheckVersionSetsStateOfEachBranch(string Case, string Message, string Action)
        {
            Launcher Launcher = new();
            if (Case != "no game")
            {
                // older launcher installs launcher 0.9.0 and older game installs game 2.0.0; every
                // other case installs 1.0.0 and 3.0.0.
                Launcher.Install(Case == "older launcher" ? "0.9.0" : "1.0.0", Case == "older game" ? "2.0.0" : "3.0.0");
            }
            else
            {
                Launcher.WriteVersion("1.0.0", "");
            }
            if (Case == "missing file")
            {
                File.Delete(Path.Combine(Launcher.Root, "game/data/lang.txt"));
            }
            if (Case == "other length")
            {
                // One extra line changes the file's length while its name stays, so the length
                // check flags it.
                File.AppendAllText(Path.Combine(Launcher.Root, "game/data/lang.txt"), "fr Bienvenue\n");
            }

            Launcher.Open();

            Assert.Equal(Message, Launcher.Text("MainMessage"));
            Assert.Equal(Action, Launcher.Action());
        }

        [AvaloniaFact]
        public void WebPagesGoToBrowserAndCarouselRotates()
        {
            Launcher Launcher = new();
            Launcher.Open();
            // Found by its content text among the window's logical descendants.
            Button Patch = Launcher.Window.GetLogicalDescendants().OfType<Button>().First(Button => (string)Button.Content == "Patch Notes");

            Launcher.Click(Patch);
            Launcher.Click(Launcher.Find<Button>("HelpButton"));
            Launcher.Click(Launcher.Find<UpdateItem>("Update2").FindControl<Button>("Link"));
            // The carousel advances on its own timer; at index 1 the second dot shows opacity 1.0
            // and the first 0.3, compared to three decimals.
            Launcher.Wait(() => Launcher.Find<Carousel>("carousel").SelectedIndex == 1);
            Assert.Equal(1.0, Launcher.Find<Avalonia.Controls.Shapes.Ellipse>("CarDot2").Opacity, 3);
            Assert.Equal(0.3, Launcher.Find<Avalonia.Controls.Shapes.Ellipse>("CarDot1").Opacity, 3);
            Button Slide = Launcher.Window.GetLogicalDescendants().OfType<Button>().First(Button => Button.Width == 630);
            Launcher.Click(Slide);
            // The fifth slide and the third news slot have no entry, so they open nothing.
            Launcher.Find<Carousel>("carousel").SelectedIndex = 4;
            Launcher.Click(Slide);
            Launcher.Click(Launcher.Find<UpdateItem>("Update3").FindControl<Button>("Link"));

            // A log of four newline-terminated lines splits into five parts, so more than 4 means
            // all four openings were logged. Both lists are sorted before comparing, because the
            // openings may be logged in any order.
            Launcher.Wait(() => Launcher.Log().Split('\n').Length > 4);
            Assert.Equal(new[]
            {
                "xdg-open https://www.calvalia.example/updates",
                "xdg-open http://calvalia.example",
                "xdg-open https://www.calvalia.example/updates/maintenance",
                "xdg-open https://www.calvalia.example/prod/promo/2",
            }.Order(), Launcher.Log().Trim().Split('\n').Order());
        }

        [AvaloniaFact]
        public void EnvironmentSwitchLoadsQaThenProduction()
        {
            Launcher Launcher = new();
            Launcher.Install("1.0.0", "3.0.0");
            Launcher.Open();
            ComboBox Enviroment = Launcher.Find<ComboBox>("Enviroment");
            TextBlock News = Launcher.Find<UpdateItem>("Update1").FindControl<TextBlock>("Text");

            // Index 1 loads the QA configuration, whose version differs from the installed
            // production files, so the action becomes DOWNLOAD.
            Enviroment.SelectedIndex = 1;
            Launcher.Wait(() => News.Text == "QA build 3.1.0 ready for testing" && Launcher.Text("SubMessage") == "Version 3.1.0");
            Assert.Equal("DOWNLOAD", Launcher.Action());

            // Index 3 returns to production, where the installed game matches and the action is
            // PLAY again.
            Enviroment.SelectedIndex = 3;
            Launcher.Wait(() => News.Text == "Calvalia 3.0.0 is live!" && Launcher.Text("SubMessage") == "Version 3.0.0");
            Assert.Equal("PLAY", Launcher.Action());

            // The nightly build has no config bucket.
            Enviroment.SelectedIndex = 0;
            Launcher.Wait(() => Launcher.Text("MainMessage") == "Unable to Load the Launcher");
        }
    }
}
