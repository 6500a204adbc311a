/*
 * Drives the installer wizard from the static ViewModel and Configuration, which App sets before
 * it constructs the window. Pages are created on first use and cached, so a page revisited with
 * Back keeps its state. Next and Back move to the nearest page that applies, and UpdateButtons
 * recomputes the buttons after every page change and install result. The Install page starts its
 * work when it is shown and reports back through callbacks that set finished.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using OpenTap.Installer.Pages;

namespace OpenTap.Installer
{
    /// <summary>
    /// The wizard: walks the pages in InstallerPages order, skipping the optional pages that do not
    /// apply, and starts the work on the Install page.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static InstallerViewModel ViewModel { get; set; }
        public static InstallerConfiguration Configuration { get; set; }

        /// <summary>
        /// The cache keeps one control per page, so the Install page and its callbacks are created
        /// only once.
        /// </summary>
        readonly Dictionary<InstallerPages, UserControl> pages = new Dictionary<InstallerPages, UserControl>();
        InstallerPages current;
        /// <summary>
        /// Set when the Install page has succeeded or failed; Next then closes the window.
        /// </summary>
        bool finished;

        public MainWindow()
        {
            InitializeComponent();
            // The constructor reads both static properties, so they must be set before the window
            // is constructed.
            Title = Configuration.Name + (ViewModel.IsUninstall ? " Uninstall" : " Setup");
            // The pages bind to the view model through the inherited DataContext.
            DataContext = ViewModel;
            ShowPage(InstallerPages.Welcome);
        }

        bool Applies(InstallerPages page)
        {
            switch (page)
            {
                case InstallerPages.License:
                    return !ViewModel.IsUninstall && !string.IsNullOrEmpty(Configuration.EULA);
                case InstallerPages.Privacy:
                    return !ViewModel.IsUninstall;
                case InstallerPages.PreOptions:
                    return !ViewModel.IsUninstall && ViewModel.ExistingInstallation != null;
                case InstallerPages.Options:
                    return ViewModel.IsUninstall;
                case InstallerPages.Destination:
                    return !ViewModel.IsUninstall && !ViewModel.KeepExisting;
                case InstallerPages.Failed:
                    // Shown only when the installation fails.
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The nearest page before (-1) or after (+1) the current one that applies, or null.
        /// </summary>
        InstallerPages? Step(int direction)
        {
            // The loop walks the enum values between Welcome and Failed in the given direction and
            // stops at the first page that applies.
            for (var page = current + direction; page >= InstallerPages.Welcome && page <= InstallerPages.Failed; page += direction)
            {
                if (Applies(page))
                    return page;
            }
            return null;
        }

        UserControl CreatePage(InstallerPages page)
        {
            switch (page)
            {
                case InstallerPages.License:
                    var license = new License();
                    // The buttons are refreshed whenever the page reports a change, so accepting
                    // the licence enables Next.
                    license.PropertyChanged += (s, e) => UpdateButtons();
                    return license;
                case InstallerPages.Privacy:
                    return new Privacy();
                case InstallerPages.PreOptions:
                    return new PreOptions();
                case InstallerPages.Options:
                    return new Options();
                case InstallerPages.Destination:
                    return new Destination();
                case InstallerPages.Install:
                    var install = new Install();
                    // Both callbacks are marshalled through Dispatcher.Invoke, so the button and
                    // page changes run on the window's thread.
                    install.InstallSuccess = () => Dispatcher.Invoke(() =>
                    {
                        finished = true;
                        UpdateButtons();
                    });
                    install.InstallFailed = message => Dispatcher.Invoke(() =>
                    {
                        finished = true;
                        // Failed never applies, so it is reached only here, by showing it
                        // directly.
                        ShowPage(InstallerPages.Failed);
                        MessageBox.Show(this, message, Configuration.Name + " Setup failed", MessageBoxButton.OK, MessageBoxImage.Error);
                    });
                    return install;
                case InstallerPages.Failed:
                    return new Failed();
                default:
                    return new Welcome();
            }
        }

        void ShowPage(InstallerPages page)
        {
            // A page is created only the first time it is shown and reused after that.
            if (!pages.TryGetValue(page, out var control))
                pages[page] = control = CreatePage(page);
            current = page;
            PageHost.Content = control;
            UpdateButtons();
            // The install is started only after the buttons have been updated, so Back, Cancel and
            // Next are already disabled while it runs.
            if (page == InstallerPages.Install)
                ((Install)control).StartInstall();
        }

        void UpdateButtons()
        {
            bool installing = current == InstallerPages.Install && !finished;
            // Back stays disabled once the install has begun or finished, so the finished pages
            // cannot be left backwards.
            BackButton.IsEnabled = !installing && !finished && Step(-1) != null;
            CancelButton.IsEnabled = !installing && !finished;
            // The License page lets the user on only after accepting.
            NextButton.IsEnabled = !installing && (current != InstallerPages.License || ((License)PageHost.Content).LicenseAccepted);
            // For example, on the page before Install the label reads "Install", or "Uninstall"
            // when uninstalling; once finished it reads "Finish".
            NextButton.Content = finished ? "Finish" : Step(1) == InstallerPages.Install ? (ViewModel.IsUninstall ? "Uninstall" : "Install") : "Next >";
        }

        void NextClick(object sender, RoutedEventArgs e)
        {
            // After a success or a failure, Next closes the window instead of moving on.
            if (finished)
                Close();
            else
                ShowPage(Step(1).Value);
        }

        void BackClick(object sender, RoutedEventArgs e)
        {
            ShowPage(Step(-1).Value);
        }

        void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
