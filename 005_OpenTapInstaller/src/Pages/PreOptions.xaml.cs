/*
 * PreOptions page: shows the top banner and confirms, by dialog, any choice that would completely
 * remove the existing installation, either through a check box or a radio button; answering No
 * reverts the choice.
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
    /// Interaction logic for PreOptions.xaml
    /// </summary>
    public partial class PreOptions : UserControl
    {
        public PreOptions()
        {
            this.InitializeComponent();
            Image.Source = new BitmapImage(new Uri(Path.Combine(Directory.GetCurrentDirectory(), "TopImage.png")));
        }

       

        private void CheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded && this.IsVisible)
            {
                var cb = sender as CheckBox;
                // Unlike the Options page, the check box itself must also be visible, so a hidden
                // box checked by code does not prompt.
                if (cb != null && cb.IsVisible)
                {
                    var result = MessageBox.Show("Are you sure you want to completely remove the existing installation folder, including packages and settings?",
                                                 "Completely Remove Existing Installation?",
                                                 MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No)
                        cb.IsChecked = false;
                }
            }
        }

        private void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded && this.IsVisible)
            {
                var rb = sender as RadioButton;
                // Same guard as the check box handler: page loaded and visible, sender a visible
                // radio button.
                if (rb != null && rb.IsVisible)
                {
                    var result = MessageBox.Show("Are you sure you want to completely remove the existing installation folder, including packages and settings?",
                                                 "Completely Remove Existing Installation?",
                                                 MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // Reverting selects KeepExistingRadio rather than unchecking the sender, so
                    // the keep option becomes the current choice.
                    if (result == MessageBoxResult.No)
                        KeepExistingRadio.IsChecked = true;
                }
            }
        }
    }
}
