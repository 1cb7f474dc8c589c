using Amazon.S3.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace CyriBex
{
    /// <summary>
    /// Picks the game files that need downloading, hands them to S3Manager and finishes once every
    /// file is on disk. Game files live under "../" + S3Manager.GamePath.
    /// </summary>
    class FileManager
    {
        /// <summary>
        /// One file to download. Filename is the S3 key, a path under the game folder.
        /// </summary>
        public class GameFile
        {
            public string Filename { get; set; }
            public long Size { get; set; }
            public long BytesDownloaded { get; set; }
            public bool IsCompleted { get; set; }
        }

        private List<GameFile> Files = new();
        private int Finished = 0;

        public FileManager()
        {

        }

        /// <summary>
        /// Downloads each game file that is missing or has another length than its S3 object.
        /// </summary>
        public async void DownloadGameFiles(ElementManager EManager, ConfigurationManager CFManager, S3Manager S3Manager)
        {
            await DownloadFiles(EManager, CFManager, S3Manager, (FilePath, S3File) => new FileInfo(FilePath).Length != S3File.Size);
        }

        /// <summary>
        /// Downloads each game file that is missing or whose MD5 differs from its S3 object's ETag.
        /// </summary>
        public async void Verify(ElementManager EManager, ConfigurationManager CFManager, S3Manager S3Manager)
        {
            await DownloadFiles(EManager, CFManager, S3Manager, (FilePath, S3File) =>
            {
                using FileStream Stream = File.OpenRead(FilePath);
                return !string.Equals(Convert.ToHexString(MD5.HashData(Stream)), S3File.ETag.Trim('"'), StringComparison.OrdinalIgnoreCase);
            });
        }

        private async Task DownloadFiles(ElementManager EManager, ConfigurationManager CFManager, S3Manager S3Manager, Func<string, S3Object, bool> IsChanged)
        {
            EManager.SetActionHiddenState();
            EManager.SetMessage("Downloading Game Files", "Please wait..");

            try
            {
                List<GameFile> Changed = new();
                foreach (S3Object S3File in await S3Manager.GetGameFileList())
                {
                    string FilePath = "../" + S3Manager.GamePath + "/" + S3File.Key;
                    if (!File.Exists(FilePath) || IsChanged(FilePath, S3File))
                    {
                        Changed.Add(new GameFile { Filename = S3File.Key, Size = S3File.Size });
                    }
                }

                Files = Changed;
                Finished = 0;

                if (Files.Count == 0)
                {
                    CheckForFileDownloadCompletion(EManager, CFManager, S3Manager);
                }
                else
                {
                    await S3Manager.DownloadGameFiles(EManager, this, CFManager, Files);
                }
            }
            catch (Exception Error)
            {
                // A failed listing or download is shown, and UPDATE tries again.
                EManager.SetMessage("Download Failed", Error.Message);
                EManager.SetActionUpdateState();
            }
        }

        /// <summary>
        /// Called as each file completes; the downloads run in parallel, so only the first call
        /// that sees every file complete finishes. The completion event comes before the file is
        /// flushed, so the finish waits until every file has its full length on disk.
        /// </summary>
        public void CheckForFileDownloadCompletion(ElementManager EManager, ConfigurationManager CFManager, S3Manager S3Manager)
        {
            List<GameFile> Current = Files;
            if (!Current.TrueForAll(file => file.IsCompleted) || Interlocked.Exchange(ref Finished, 1) == 1)
            {
                return;
            }

            Task.Run(async () =>
            {
                foreach (GameFile file in Current)
                {
                    string FilePath = "../" + S3Manager.GamePath + "/" + file.Filename;
                    while (!File.Exists(FilePath) || new FileInfo(FilePath).Length != file.Size)
                    {
                        await Task.Delay(50);
                    }
                }

                CFManager.CurrentVersion.game_version = CFManager.Version.game_version;
                File.WriteAllText("../data/version.json", JsonConvert.SerializeObject(CFManager.CurrentVersion));

                CFManager.CheckVersion(EManager, S3Manager);
                EManager.EnableEnviromentDropdown(true);
            });
        }

        public void SwitchEnviromentMessage(ElementManager EManager)
        {
            EManager.SetMessage("Switching Environment", "Please wait..");
            EManager.SetActionHiddenState();
        }
    }
}
