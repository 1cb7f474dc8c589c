/*
 * Loads the launcher's remote configuration and decides which action the launcher offers.
 * FetchLauncherConfigFiles downloads config.json, manifest.txt and the latest version through
 * S3Manager and parses them into ManifestFile, Launcher and Version. CheckVersion reads those
 * fields, so the fetch has to run first. It then compares the local version.json, the game folder
 * and the manifest against them, and sets one button state and message through ElementManager.
 */
using Avalonia.Controls;
using Newtonsoft.Json;
using System;
using System.IO;

namespace CyriBex
{
    class ConfigurationManager
    {
        public string[] ManifestFile;

        public LauncherConfig Launcher;
        /// <summary>
        /// Latest versions as fetched; CurrentVersion holds what the local version.json records.
        /// </summary>
        public VersionConfig Version;
        public VersionConfig CurrentVersion;

        public ConfigurationManager()
        {
            // All paths are relative to the working directory, and the reads in this class expect
            // this folder to exist.
            if (!Directory.Exists("../data"))
            {
                Directory.CreateDirectory("../data");
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first that fails: missing or outdated launcher
        /// version, empty game folder, outdated game version, then manifest files. Only if all of
        /// them pass does it show the play state.
        /// </summary>
        public void CheckVersion(ElementManager EManager, S3Manager SManager)
        {
            CurrentVersion = new VersionConfig();

            if (File.Exists("../data/version.json"))
            {
                CurrentVersion = JsonConvert.DeserializeObject<VersionConfig>(File.ReadAllText("../data/version.json"));
                EManager.SetVersionMessage("Launcher Version " + CurrentVersion.launcher_version, "");

                if(CurrentVersion.launcher_version != Version.launcher_version)
                {
                    EManager.SetMessage("New Launcher Version!", "Please update the launcher to version " + Version.launcher_version);
                    EManager.SetActionLauncherState();
                    return;
                }
            }
            else
            {
                EManager.SetMessage("Missing version file", "Please update the launcher to restore..");
                EManager.SetActionLauncherState();
                EManager.SetVersionMessage("Missing version file", "");
                return;
            }

            // MainWindow.Update creates the game directory before this runs, so the listing finds it
            // even before the first download.
            string[] Games = Directory.GetFiles("../" + SManager.GamePath, "*", SearchOption.AllDirectories);
            // An empty game folder means nothing is installed yet, so it offers a download rather
            // than an update.
            if (Games.Length == 0)
            {
                EManager.SetMessage("Game Ready to Download!", "Version " + Version.game_version);
                EManager.SetActionDownloadState();
                EManager.SetVersionMessage("Launcher Version " + CurrentVersion.launcher_version, "No game installed");
                return;
            }

            if(CurrentVersion.game_version != Version.game_version)
            {
                EManager.SetMessage("New Version Available!", "Version " + Version.game_version);
                EManager.SetActionUpdateState();
                EManager.SetVersionMessage("Launcher Version " + CurrentVersion.launcher_version, "Game Version " + CurrentVersion.game_version);
                return;
            }

            // Every non-empty manifest line needs a game file whose relative path it contains and
            // whose byte size equals its second field. For example, the line "data.pak 2048" is
            // met by a file data.pak of 2048 bytes. The search scans all of Games for each line.
            foreach (string ManifestLine in ManifestFile)
            {
                if (ManifestLine == "")
                    continue;

                bool Found = false;

                foreach (string Game in Games)
                {
                    // Makes the path relative to the game folder using the platform's separator. Each
                    // manifest line is expected to be "path size", with the size as the second
                    // space-separated field.
                    if (ManifestLine.Contains(Game.Replace("../" + SManager.GamePath + Path.DirectorySeparatorChar, "")))
                    {
                        // A line with no space has no field at index 1, and indexing it throws.
                        if (((new FileInfo(Game)).Length.ToString() == (ManifestLine.Split(' ', StringSplitOptions.None)[1])))
                        {
                            Found = true;
                            break;
                        }
                    }
                }

                if (Found == false)
                {
                    EManager.SetMessage("Missing Game Files", "Please update and download the missing files..");
                    EManager.SetActionUpdateState();
                    EManager.SetVersionMessage("Launcher Version " + CurrentVersion.launcher_version, "Missing game files");
                    return;
                }
            }

            EManager.SetMessage("Game Ready!", "Version " + Version.game_version);
            // Both versions match the fetched ones at this point, so Version gives the same labels
            // CurrentVersion would.
            EManager.SetVersionMessage("Launcher Version " + Version.launcher_version, "Calvalia Version " + Version.game_version);
            EManager.SetActionPlayState();
        }

        public void FetchLauncherConfigFiles(S3Manager S3Manager)
        {
            S3Manager.DownloadConfig("config.json");
            S3Manager.DownloadConfig("manifest.txt");
            S3Manager.DownloadVersion();

            ManifestFile = File.ReadAllLines("../data/manifest.txt");
            Launcher = JsonConvert.DeserializeObject<LauncherConfig>(File.ReadAllText("../data/config.json"));
            // version-temp.json is read and then deleted, so the local version.json keeps
            // recording the installed version for CheckVersion.
            Version = JsonConvert.DeserializeObject<VersionConfig>(File.ReadAllText("../data/version-temp.json"));
            File.Delete("../data/version-temp.json");
        }
    }
}
