/*
 * Installer page that shows a header image and proposes a default install folder each time it
 * becomes visible. That folder is derived from the installation option and the existing
 * installation, both held in MainWindow.ViewModel. A path the user chose is left untouched. The
 * browse button lets the user pick any folder.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace OpenTap.Installer.Pages
{
    /// <summary>
    /// Interaction logic for Destination.xaml
    /// </summary>
    public partial class Destination : UserControl
    {
        public Destination()
        {
            InitializeComponent();
            Image.Source = new BitmapImage(new Uri(Path.Combine(Directory.GetCurrentDirectory(), "TopImage.png")));

            this.IsVisibleChanged += (sender, args) =>
            {
                // Uninstalls need no destination, and hidden or not yet loaded pages are skipped.
                if (!IsVisible || !IsLoaded || MainWindow.ViewModel.IsUninstall)
                    return;
                
                
                string default64Pick = Path.Combine("C:\\Program Files", MainWindow.Configuration.DefaultInstallDir);
                string default32Pick = Path.Combine("C:\\Program Files (x86)", MainWindow.Configuration.DefaultInstallDir);
                
                // Only change the choice of destination if the installation option has changed and the destination is the default destination.
                if (MainWindow.ViewModel.Destination != null && MainWindow.ViewModel.Destination != default64Pick && MainWindow.ViewModel.Destination != default32Pick)
                    return;
                
                // On an upgrade, a default path that is the existing installation's location is
                // kept.
                if (!MainWindow.ViewModel.CleanInstall && MainWindow.ViewModel.Destination != null)
                {
                    // There is already an existing installation and we don't want to change the path.
                    if (MainWindow.ViewModel.ExistingInstallation?.Location == MainWindow.ViewModel.Destination)
                        return;
                }
                
                // E.g. with DefaultInstallDir "App", choosing X86 on a 64-bit system turns
                // C:\Program Files\App into C:\Program Files (x86)\App; without 64-bit support it
                // stays under C:\Program Files.
                switch (MainWindow.ViewModel.InstallationOption)
                {
                    case InstallationOption.X64:
                        MainWindow.ViewModel.Destination = default64Pick;
                        break;
                    case InstallationOption.X86:
                        MainWindow.ViewModel.Destination = MainWindow.ViewModel.Is64BitSupported ? default32Pick : default64Pick;
                        break;
                }
            };
        }

        /// <summary>
        /// The dialog opens at the current destination and writes back only on OK, so cancelling
        /// keeps the old value.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = MainWindow.ViewModel.Destination;
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                MainWindow.ViewModel.Destination = folderBrowserDialog.SelectedPath;
            }
        }
    }
}
