/*
 * Downloads launcher configuration and game files from S3 buckets for a chosen environment.
 * SetEnviroments picks a key index, which selects credentials and region, and an environment
 * index, which selects buckets and the local game folder. The Create methods build TransferUtility
 * clients from those indexes, and the download methods call through those fields, so the matching
 * Create method must run first. Game files are listed page by page, then all downloaded at once,
 * with per-file progress summed into a UI progress bar and each finished file reported to
 * FManager.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Threading;
using Amazon;
using Amazon.S3;
using Amazon.S3.Transfer;
using Amazon.S3.Model;

namespace CyriBex;

internal class S3Manager
{
    /// <summary>
    /// A key index reads the same position in API_Keys, API_Secrets and AWS_Regions, so these three
    /// arrays are used in parallel.
    /// </summary>
    static string[] API_Keys = new[] { "", "YOUR_AWS_ACCESS_KEY_ID" };
    static string[] API_Secrets = new[] { "", "YOUR_AWS_SECRET_ACCESS_KEY" };
    private static RegionEndpoint[] AWS_Regions = new[] { RegionEndpoint.USWest2, RegionEndpoint.USEast1 };
    /// <summary>
    /// Both bucket arrays are indexed by the environment index and have four entries each, so
    /// bucket lookups accept only 0 to 3.
    /// </summary>
    static string[] AWSBuckets_Config = new[] { "", "qa-cyribex", "dev-cyribex", "prod-cyribex" };
    static string[] AWSBuckets_Files = new[] { "", "qa-calvalia-game", "", "prod-calvalia-game" };

    public TransferUtility ConfigFileTransfer;
    public TransferUtility GameFilesFileTransfer;

    private int APIEnviromentKeyIndex = 0;
    private int APIEnviromentIndex = 0;
    public string GamePath = "dev";

    public S3Manager()
    {
    }

    public void SetEnviroments(int EnviromentKeyIndex, int EnviromentIndex)
    {
        APIEnviromentKeyIndex = EnviromentKeyIndex;
        APIEnviromentIndex = EnviromentIndex;

        // Index 3 and any value outside 0 to 3 both give "game".
        switch (EnviromentIndex)
        {
            case 0:
                GamePath = "dev";
                break;
            case 1:
                GamePath = "qa";
                break;
            case 2:
                GamePath = "staging";
                break;
            case 3:
                GamePath = "game";
                break;
            default:
                GamePath = "game";
                break;
        }
    }

    public void CreateFileTransferUtilityConfig()
    {
        // The key index is read when this runs, so a later SetEnviroments does not change this
        // client; call it again after switching.
        ConfigFileTransfer = new TransferUtility(new AmazonS3Client(API_Keys[APIEnviromentKeyIndex], API_Secrets[APIEnviromentKeyIndex], AWS_Regions[APIEnviromentKeyIndex]));
    }

    public void CreateFileTransferUtilityGameFiles()
    {
        GameFilesFileTransfer = new TransferUtility(new AmazonS3Client(API_Keys[APIEnviromentKeyIndex], API_Secrets[APIEnviromentKeyIndex], AWS_Regions[APIEnviromentKeyIndex]));
    }

    public void DownloadConfig(string Filename)
    {
        // Saved under ../data/ with the object key as its name, relative to the working directory.
        ConfigFileTransfer.Download("../data/" + Filename, AWSBuckets_Config[APIEnviromentIndex], Filename);
    }

    public void DownloadVersion()
    {
        // Saved as version-temp.json rather than version.json, so the existing local version.json
        // is left untouched by this download.
        ConfigFileTransfer.Download("../data/version-temp.json", AWSBuckets_Config[APIEnviromentIndex], "version.json");
    }

    public void DownloadConfigPromoImage(string ImageName)
    {
        ConfigFileTransfer.Download("../data/images/ " + ImageName + ".png", AWSBuckets_Config[APIEnviromentIndex], "images/" + ImageName + ".png");
    }

    public async Task<IList<S3Object>> GetGameFileList()
    {
        // Builds its own client instead of using the TransferUtility fields, so it does not need
        // either Create method to have run.
        AmazonS3Client S3Client = new AmazonS3Client(API_Keys[APIEnviromentKeyIndex], API_Secrets[APIEnviromentKeyIndex], AWS_Regions[APIEnviromentKeyIndex]);

        ListObjectsRequest S3Request = new ListObjectsRequest();
        S3Request.BucketName = AWSBuckets_Files[APIEnviromentIndex];
        S3Request.Prefix = "";

        string token = null;
        List<S3Object> FileListResult = new List<S3Object>();
        // ListObjects returns results in pages. NextMarker is copied into Marker so the next
        // request resumes after this page, and the loop ends when no marker comes back.
        do
        {
            ListObjectsResponse response = await S3Client.ListObjectsAsync(S3Request).ConfigureAwait(false);

            FileListResult.AddRange(response.S3Objects);

            token = response.NextMarker;
            S3Request.Marker = token;
        }
        while (token != null);

        return FileListResult;
    }

    public async Task<bool> DownloadGameFiles(ElementManager EManager, FileManager FManager, ConfigurationManager CFManager, List<FileManager.GameFile> Files)
    {
        // The sum of the declared sizes is the fixed denominator for the percentage.
        long TotalBytesToDownload = 0;
        foreach (FileManager.GameFile file in Files)
        {
            TotalBytesToDownload += file.Size;
        }

        List<Task> Downloads = new List<Task>();
        foreach (FileManager.GameFile GameFile in Files)
        {
            TransferUtilityDownloadRequest request = new TransferUtilityDownloadRequest()
            {
                BucketName = AWSBuckets_Files[APIEnviromentIndex],
                FilePath = "../" + GamePath + "/" + GameFile.Filename,
                Key = GameFile.Filename
            };

            request.WriteObjectProgressEvent += (sender, e) =>
            {
                // The event reports a running total for this object, so the value is assigned, not
                // added.
                GameFile.BytesDownloaded = e.TransferredBytes;

                // Downloads run concurrently, so the total is re-summed over all files on each
                // event. Example: two 50 MB files at 20 MB and 30 MB give 50 of 100 MB, shown as
                // "Downloading 50%" and "100mb".
                long TotalCompleted = 0;
                foreach (FileManager.GameFile file in Files)
                {
                    TotalCompleted += file.BytesDownloaded;
                }

                // The progress event may fire off the UI thread, so the control updates are posted
                // to Avalonia's dispatcher.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    EManager.SetProgressMessage("Downloading " + (int)(((float)TotalCompleted / TotalBytesToDownload) * 100) + "%", Math.Round(TotalBytesToDownload / 1000000.0f, 2) + "mb");
                    EManager.SetProgressBarValueCurMax(TotalCompleted, TotalBytesToDownload);
                }, DispatcherPriority.Normal);

                if (e.IsCompleted)
                {
                    // The flag is set before FManager checks, so that check counts this file as
                    // done.
                    GameFile.IsCompleted = true;
                    FManager.CheckForFileDownloadCompletion(EManager, CFManager, this);
                }
            };

            // This is not awaited here, so every download runs at once; the WriteObjectProgressEvent
            // tells when each one is completed.
            Downloads.Add(GameFilesFileTransfer.DownloadAsync(request));
        }
        // Returns when every download has finished, and throws if any of them failed.
        await Task.WhenAll(Downloads);
        // Reached only when no download threw.
        return true;
    }
}
