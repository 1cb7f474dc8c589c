using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace CyriBex;

public partial class MainWindow : Window
{
    FileManager FManager;
    ElementManager EManager;
    CarouselManager CRManager;
    ConfigurationManager CFManager;
    S3Manager S3Manager;
    APIManager APIManager;

    const bool DEVELOPMENT_MODE = false;

    public MainWindow()
    {
        InitializeComponent();

        FManager = new FileManager();
        EManager = new ElementManager();
        CRManager = new CarouselManager();
        CFManager = new ConfigurationManager();
        S3Manager = new S3Manager();
        APIManager = new APIManager();

        EManager.FetchElements(this);
        EManager.UpdateEnviromentDropdown(DEVELOPMENT_MODE);

        // Selects the initial environment pair before the first Update(). A later dropdown change
        // passes (index > 1 ? 1 : 0, index), so indexes 2 and 3 map to 1 and indexes 0 and 1 map
        // to 0.
        S3Manager.SetEnviroments(1, 3);

        Update().ContinueWith(ShowUpdateFailure);
    }

    /// <summary>
    /// Shows why Update failed, such as an unreachable config bucket, so the window is not left
    /// looking ready.
    /// </summary>
    void ShowUpdateFailure(Task Updated)
    {
        if (Updated.IsFaulted)
        {
            EManager.SetMessage("Unable to Load the Launcher", Updated.Exception.GetBaseException().Message);
            EManager.SetActionHiddenState();
        }
    }

    //Update loop that is run when the window is created and when the enviroment is updated
    async Task<bool> Update()
    {
        // Game files live one level above the launcher's working directory, so every game path
        // here is prefixed with "../".
        if (!Directory.Exists("../" + S3Manager.GamePath))
        {
            Directory.CreateDirectory("../" + S3Manager.GamePath);
        }

        ///Download a config for the S3Manager
        S3Manager.CreateFileTransferUtilityConfig();

        ///Download the files to verify and update
        S3Manager.CreateFileTransferUtilityGameFiles();        

        ///Download Launcher files to build out the UI
        CFManager.FetchLauncherConfigFiles(S3Manager);

        ///Get the Online status of the server
        APIManager.GetServerStatus(EManager);

        ///Pick random carousel items and display them when available
        CRManager.DownloadImages(S3Manager, EManager, CFManager.Launcher.promotional_items);
        // Rotate is called right after DownloadImages is started, and neither call is awaited
        // here.
        CRManager.Rotate(EManager);                        

        ///Add all the updates to the updates displayed in the home screen
        EManager.PopulateUpdates(CFManager.Launcher.update_items);

        ///Set the message and progress bar
        EManager.SetMessage("Checking Version", "Please wait..");
        EManager.SetProgressMessage("", "");
        EManager.SetProgressBarValue(0);
        EManager.SetActionHiddenState();

        ///Check what files are missing or need to be replaced, then disable the launcher dropdown
        CFManager.CheckVersion(EManager, S3Manager);
        // The dropdown is turned off here and is not turned back on anywhere in this method.
        EManager.EnableEnviromentDropdown(false);        

        return true;
    }

    ///When the enviroment button changes, we update the config files needed to get the correct game files
    private async void OnEnviromentChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged can fire while InitializeComponent is still running, before S3Manager
        // is assigned, so the null check skips that first event.
        if (S3Manager != null)
        {
            ///Disable the dropdown
            EManager.EnableEnviromentDropdown(false); 

            ///Clean up the files to start the download again
            FManager.SwitchEnviromentMessage(EManager);

            ///Force reload the configurations for the new enviroment
            S3Manager.SetEnviroments(((ComboBox)sender).SelectedIndex > 1 ? 1 : 0, ((ComboBox)sender).SelectedIndex);
            // Update() runs on a thread-pool thread, so any UI work inside the manager calls
            // happens off the UI thread.
            await Task.Run(() => { return Update(); }).ContinueWith(ShowUpdateFailure);            
        }
    }

    ///Open a URL
    private void OnButtonClickWeb(Object sender, RoutedEventArgs e)
    {
        var psi = new ProcessStartInfo
        {
            FileName = ((Button)sender).Tag.ToString(),
            UseShellExecute = true
        };
        Process.Start(psi);
    }

    ///Open the Carousel image web page
    private void OnCarClickWeb(Object sender, RoutedEventArgs e)
    {
        CRManager.OpenCarouselPage(EManager);
    }

    ///Open the Help Web page
    private void OnHelpButton(Object sender, RoutedEventArgs e)
    {
        var psi = new ProcessStartInfo
        {
            FileName = "http://calvalia.example",
            UseShellExecute = true
        };
        Process.Start(psi);
    }

    ///Verify all the files for corruption
    private void OnVerifyButton(Object sender, RoutedEventArgs e)
    {
        FManager.Verify(EManager, CFManager, S3Manager);
    }

    ///General Action Button for actions needed
    private void OnActionButton(Object sender, RoutedEventArgs e)
    {        
        ///Update the launcher and run the other launcher
        if (EManager.IsUpdateLauncherState())
        {            
            // The current game version is written into data/version.json before the updater
            // starts, so the version on disk matches what is installed.
            CFManager.Version.game_version = CFManager.CurrentVersion.game_version;
            File.WriteAllText("../data/version.json", JsonConvert.SerializeObject(CFManager.Version));

            Process Updater = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = "../updater",
                    FileName = "../updater/Launcher-Updater.exe"
                }
            };

            Updater.Start();
            // The short pause gives the new process time to start before this window closes and
            // the launcher exits.
            Thread.Sleep(500);
            Close();
        }
        ///Update the Calvalia Game Files
        else if (EManager.IsUpdateState())
        {
            // This only downloads files. The button state decides what the next click does.
            FManager.DownloadGameFiles(EManager, CFManager, S3Manager);
        }
        ///Start the Calvalia Game Client
        else
        {
            Process Game = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = "../" + S3Manager.GamePath,
                    FileName = "../" + S3Manager.GamePath + "/Calvalia.exe"
                }                
            };
            
            Game.Start();
            // The same pause as the updater branch keeps the game from losing its parent before it
            // has started.
            Thread.Sleep(500);
            Close();
        }        
    }    
}
