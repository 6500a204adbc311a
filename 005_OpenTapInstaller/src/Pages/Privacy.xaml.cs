/*
 * Privacy page: shows the top banner and opens links from the privacy text outside the installer.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.ComponentModel;

namespace OpenTap.Installer.Pages
{
    /// <summary>
    /// Interaction logic for Privacy.xaml
    /// </summary>
    public partial class Privacy : UserControl, INotifyPropertyChanged
    {
        public Privacy()
        {
            this.InitializeComponent();
            Image.Source = new BitmapImage(new Uri(Path.Combine(Directory.GetCurrentDirectory(), "TopImage.png")));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no name given, listeners treat the notification as all properties changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void HyperLink_Clicked(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process with the link's absolute URI as the file name.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops WPF's default navigation of the hyperlink.
            e.Handled = true;
        }

       
    }
}
