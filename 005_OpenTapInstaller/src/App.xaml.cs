using System.Windows;

namespace OpenTap.Installer
{
    /// <summary>
    /// Starts the installer: "--uninstall" removes the installation, "--quiet" works without a
    /// window and ends with exit code 0 on success and 1 on failure.
    /// </summary>
    public partial class App : Application
    {
        void OnStartup(object sender, StartupEventArgs e)
        {
            // Application has a MainWindow property, so the window class is named in full here.
            OpenTap.Installer.MainWindow.Configuration = InstallerConfiguration.Load(InstallerConfiguration.FileName);
            OpenTap.Installer.MainWindow.ViewModel = new InstallerViewModel(e.Args, OpenTap.Installer.MainWindow.Configuration);

            if (OpenTap.Installer.MainWindow.ViewModel.IsQuiet)
            {
                // The Install page is not shown; it logs to the console and its result ends the program.
                var install = new Pages.Install();
                install.InstallSuccess = () => Dispatcher.Invoke(() => Shutdown(0));
                install.InstallFailed = message => Dispatcher.Invoke(() => Shutdown(1));
                install.StartInstall();
            }
            else
            {
                new OpenTap.Installer.MainWindow().Show();
            }
        }
    }
}
