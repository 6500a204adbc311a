/*
 * Welcome page: only loads SideImage.png from the current working directory into its image, where
 * the other pages use TopImage.png.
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
    /// Interaction logic for Welcome.xaml
    /// </summary>
    public partial class Welcome : UserControl
    {
        public Welcome()
        {
            this.InitializeComponent();
            Image.Source = new BitmapImage(new Uri(Path.Combine(Directory.GetCurrentDirectory(), "SideImage.png")));
        }
    }
}
