/*
 * Failure page of the installer; its only logic loads SideImage.png from the current working
 * directory into its Image control.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace OpenTap.Installer.Pages
{
    /// <summary>
    /// Interaction logic for Failed.xaml
    /// </summary>
    public partial class Failed : UserControl
    {
        public Failed()
        {
            InitializeComponent();
            Image.Source = new BitmapImage(new Uri(Path.Combine(Directory.GetCurrentDirectory(), "SideImage.png")));
        }
    }
}
