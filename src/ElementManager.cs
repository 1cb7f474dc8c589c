/*
 * Holds the MainWindow controls the launcher changes and gives the other classes one method per
 * change. FetchElements looks each control up by name and must run before any other call. Every
 * method that changes a control posts the change to the UI thread through
 * Dispatcher.UIThread.InvokeAsync and discards the returned task, so it can be called from
 * background work such as the status check. IsUpdateState and IsUpdateLauncherState instead read
 * PlayButton's label directly; the SetAction methods set that label to mark the current state.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.Collections.Generic;
using Avalonia.Threading;

namespace CyriBex
{
    class ElementManager
    {
        private ComboBox Enviroment;
        private TextBlock MainMessage;
        private TextBlock SubMessage;
        private TextBlock LauncherVersion;
        private TextBlock GameVersion;
        private TextBlock ProgressMessage;
        private TextBlock ProgressRightMessage;
        private TextBlock OnlineStatus;
        private Button HelpButton;
        private Button VerifyButton;
        private Button PlayButton;
        private ProgressBar Progress;
        private Avalonia.Controls.Shapes.Ellipse OnlineStatusCircle;

        /// <summary>
        /// Five images, Car1 to Car5, at indices 0 to 4 to match carousel slots.
        /// </summary>
        private List<Image> CarouselImages;
        /// <summary>
        /// Eleven update entries, Update1 to Update11; update_id n goes to index n - 1.
        /// </summary>
        private List<UpdateItem> UpdateEntries;
        /// <summary>
        /// Public so CarouselManager can highlight the dot for the shown slide.
        /// </summary>
        public List<Avalonia.Controls.Shapes.Ellipse> CarouselDots;
        /// <summary>
        /// Public so CarouselManager can move the carousel and read its selected index.
        /// </summary>
        public Carousel Carousel;

        public ElementManager()
        {

        }

        public void FetchElements(MainWindow Window)
        {
            // FindControl looks up controls by their name in MainWindow's markup, so these strings
            // must match it.
            Enviroment = Window.FindControl<ComboBox>("Enviroment");
            MainMessage = Window.FindControl<TextBlock>("MainMessage");
            SubMessage = Window.FindControl<TextBlock>("SubMessage");
            ProgressMessage = Window.FindControl<TextBlock>("PerMessage");
            ProgressRightMessage = Window.FindControl<TextBlock>("PerMessageRight");
            LauncherVersion = Window.FindControl<TextBlock>("OldLauncherVer");
            GameVersion = Window.FindControl<TextBlock>("OldGameVer");
            HelpButton = Window.FindControl<Button>("HelpButton");
            VerifyButton = Window.FindControl<Button>("VerifyButton");
            PlayButton = Window.FindControl<Button>("PlayButton");
            Progress = Window.FindControl<ProgressBar>("PerBar");
            Carousel = Window.FindControl<Carousel>("carousel");
            OnlineStatus = Window.FindControl<TextBlock>("OnlineStatus");
            OnlineStatusCircle = Window.FindControl<Avalonia.Controls.Shapes.Ellipse>("OnlineStatusCircle");

            // The order of each list ties a list index to a slot: index 0 is CarDot1, Car1 or
            // Update1.
            CarouselDots = new() { Window.FindControl<Avalonia.Controls.Shapes.Ellipse>("CarDot1"), Window.FindControl<Avalonia.Controls.Shapes.Ellipse>("CarDot2"), Window.FindControl<Avalonia.Controls.Shapes.Ellipse>("CarDot3"), Window.FindControl<Avalonia.Controls.Shapes.Ellipse>("CarDot4"), Window.FindControl<Avalonia.Controls.Shapes.Ellipse>("CarDot5") };

            CarouselImages = new() { Window.FindControl<Image>("Car1"), Window.FindControl<Image>("Car2"), Window.FindControl<Image>("Car3"), Window.FindControl<Image>("Car4"), Window.FindControl<Image>("Car5") };
            UpdateEntries = new() { Window.FindControl<UpdateItem>("Update1"), Window.FindControl<UpdateItem>("Update2"), Window.FindControl<UpdateItem>("Update3"), Window.FindControl<UpdateItem>("Update4"), Window.FindControl<UpdateItem>("Update5"), Window.FindControl<UpdateItem>("Update6"), Window.FindControl<UpdateItem>("Update7"), Window.FindControl<UpdateItem>("Update8"), Window.FindControl<UpdateItem>("Update9"), Window.FindControl<UpdateItem>("Update10"), Window.FindControl<UpdateItem>("Update11") };
        }

        /// <summary>
        /// Only changes visibility; EnableEnviromentDropdown separately controls whether the
        /// dropdown accepts input.
        /// </summary>
        public void UpdateEnviromentDropdown(bool Visibile)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                Enviroment.IsVisible = Visibile;
                });
        }

        public void EnableEnviromentDropdown(bool Enabled)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                Enviroment.IsEnabled = Enabled;
            });
        }

        public void SetCarouselImage(int Ind, string ImageName)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Loads a PNG from the data images folder, adding the .png extension to the image
                // name.
                CarouselImages[Ind].Source = new Bitmap("../data/images/ " + ImageName + ".png");
            });
        }

        /// <summary>
        /// Shows the text and colors the status circle green for online, red for offline.
        /// </summary>
        public void SetOnlineStatus(bool IsOnline)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                OnlineStatus.Text = IsOnline ? "Server Online" : "Server Offline";
                OnlineStatusCircle.Fill = IsOnline ? Brush.Parse("Green") : Brush.Parse("Red");
            });
        }

        /// <summary>
        /// Each update item fills the entry at update_id - 1, so update_id 4 fills Update4. Entries
        /// not named in Updates keep what they showed.
        /// </summary>
        public void PopulateUpdates(LauncherConfig_UpdateItem[] Updates)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                // The whole list is applied in one posted action, so all entries change together
                // on the UI thread.
                foreach (LauncherConfig_UpdateItem Update in Updates)
                {
                    UpdateItem UpdateItem = UpdateEntries[Update.update_id - 1];
                    Avalonia.Controls.Shapes.Ellipse Dot = UpdateItem.FindControl<Avalonia.Controls.Shapes.Ellipse>("Dot");
                    TextBlock Date = UpdateItem.FindControl<TextBlock>("Date");
                    TextBlock Text = UpdateItem.FindControl<TextBlock>("Text");
                    Button Link = UpdateItem.FindControl<Button>("Link");

                    // An empty text hides the entry with opacity 0 instead of IsVisible, so the
                    // entry keeps its space in the layout.
                    if (Update.text != "")
                    {
                        Date.Text = Update.date;
                        Text.Text = Update.text;
                        // The URL is kept in the button's Tag rather than shown.
                        Link.Tag = Update.url;

                        Date.Opacity = 1;
                        Text.Opacity = 1;
                        Dot.Opacity = 1;
                    }
                    else
                    {
                        Date.Opacity = 0;
                        Text.Opacity = 0;
                        Dot.Opacity = 0;
                    }
                }
            });
        }

        public bool IsUpdateState()
        {
            // True for the labels set by SetActionUpdateState and SetActionDownloadState.
            return (PlayButton.Content == "UPDATE" || PlayButton.Content == "DOWNLOAD");
        }

        public bool IsUpdateLauncherState()
        {
            // True only for the label set by SetActionLauncherState.
            return (PlayButton.Content == "UPDATE LAUNCHER");
        }

        public void SetMessage(string Main, string Sub)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                MainMessage.Text = Main;
                SubMessage.Text = Sub;
            });
        }

        public void SetProgressMessage(string Left, string Right)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                ProgressMessage.Text = Left;
                ProgressRightMessage.Text = Right;
            });
        }

        public void SetVersionMessage(string Launcher, string Game)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                LauncherVersion.Text = Launcher;
                GameVersion.Text = Game;
            });
        }

        public void SetProgressBarValueCurMax(long Current, long Max)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Converts to a percentage. The float cast keeps this from being integer division,
                // so Current 250 and Max 1000 give 25 rather than 0. A Max of 0 gives infinity, or
                // NaN when Current is also 0.
                Progress.Value = (float)Current / Max * 100;
            });
        }

        public void SetProgressBarValue(int Value)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Sets the value as given, with no scaling, unlike SetProgressBarValueCurMax.
                Progress.Value = Value;
            });
        }

        public void SetActionHiddenState()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Hides all three action buttons, leaving nothing to click.
                HelpButton.IsVisible = false;
                VerifyButton.IsVisible = false;
                PlayButton.IsVisible = false;
            });
        }

        public void SetActionPlayState()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                // The only state that shows HelpButton and VerifyButton.
                HelpButton.IsVisible = true;
                VerifyButton.IsVisible = true;
                PlayButton.IsVisible = true;
                PlayButton.Content = "PLAY";
                PlayButton.Width = 400;
            });
        }

        public void SetActionUpdateState()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                HelpButton.IsVisible = false;
                VerifyButton.IsVisible = false;
                PlayButton.IsVisible = true;
                PlayButton.Content = "UPDATE";
                PlayButton.Width = 400;
            });
        }

        public void SetActionLauncherState()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                HelpButton.IsVisible = false;
                VerifyButton.IsVisible = false;
                PlayButton.IsVisible = true;
                PlayButton.Content = "UPDATE LAUNCHER";
                // Wider than the 400 used by the other states.
                PlayButton.Width = 600;
            });
        }

        public void SetActionDownloadState()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                HelpButton.IsVisible = false;
                VerifyButton.IsVisible = false;
                PlayButton.IsVisible = true;
                PlayButton.Content = "DOWNLOAD";
                PlayButton.Width = 400;
            });
        }
    }
}
