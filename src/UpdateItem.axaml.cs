/*
 * A news item control whose web button opens the URL held in its Tag with the system's default
 * handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System.Diagnostics;

namespace CyriBex;

public partial class UpdateItem : UserControl
{
    public UpdateItem()
    {
        InitializeComponent();
    }

    private void OpenWebPage(string URL)
    {
        var psi = new ProcessStartInfo();
        // With shell execute, the URL opens in the default browser instead of being started as an
        // executable.
        psi.UseShellExecute = true;
        psi.FileName = URL;
        Process.Start(psi);
    }

    private void OnButtonClickWeb(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the URL; a news slot with no entry has none.
        Button thelink = (Avalonia.Controls.Button)sender;
        if (!string.IsNullOrEmpty(thelink.Tag as string))
        {
            OpenWebPage(thelink.Tag.ToString());
        }
    }
}
