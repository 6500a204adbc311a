/*
 * Options page: shows the top banner and asks for confirmation when the user ticks the box to
 * remove the existing installation folder, unticking it again if they answer No.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace OpenTap.Installer.Pages
{
    /// <summary>
    /// Interaction logic for Options.xaml
    /// </summary>
    public partial class Options : UserControl
    {
        public Options()
        {
            this.InitializeComponent();
            Image.Source = new BitmapImage(new Uri(Path.Combine(Directory.GetCurrentDirectory(), "TopImage.png")));
        }

       

        private void CheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // Skipping the prompt before load or while hidden keeps programmatic or initial checks
            // from raising a dialog.
            if (this.IsLoaded && this.IsVisible)
            {
                var cb = sender as CheckBox;
                if (cb != null)
                {
                    var result = MessageBox.Show("Are you sure you want to completely remove the existing installation folder, including packages and settings?",
                                                 "Completely Remove Existing Installation?",
                                                 MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // Unticking raises Unchecked rather than Checked, so this does not prompt
                    // again.
                    if (result == MessageBoxResult.No)
                        cb.IsChecked = false;
                }
            }
        }
    }
}
