/*
 * License page: shows a top banner image, loads the RTF license text into the rich text box when
 * one is configured, and exposes whether the accept box is ticked, announcing each change through
 * PropertyChanged.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.ComponentModel;
namespace OpenTap.Installer.Pages
{
    /// <summary>
    /// Interaction logic for License.xaml
    /// </summary>
    public partial class License : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate (null) state reads as not accepted.
        /// </summary>
        public bool LicenseAccepted => LicenseCheckButton.IsChecked == true;
        public License()
        {
            this.InitializeComponent();
            Image.Source = new BitmapImage(new Uri(Path.Combine(Directory.GetCurrentDirectory(), "TopImage.png")));
            if (!String.IsNullOrEmpty(MainWindow.Configuration.EULA))
            {
                // The configured value only gates loading; the text always comes from EULA.rtf in
                // the current directory.
                using (var stream = File.OpenRead("EULA.rtf"))
                {
                    // Loading the file content into the RichTextBox.
                    rtb.Selection.Load(stream, DataFormats.Rtf);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void LicenseCheckChanged(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged(nameof(LicenseAccepted));
        }

       
    }
}
