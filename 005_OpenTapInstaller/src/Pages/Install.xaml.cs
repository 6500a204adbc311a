/*
 * Runs an installation or uninstallation of OpenTAP on a background thread and reports progress in
 * a log list, a status line and the console. StartInstall reads the view model and starts either
 * UninstallThread or InstallThread. InstallThread works in a fixed order: it installs the .NET 4.8
 * and .NET 6 runtimes if they are missing, checks a Windows update, optionally cleans the old
 * location, and prepares the destination folder and its permissions. It then extracts OpenTAP,
 * writes an image of the selected packages for tap.exe to install, copies files, runs actions and
 * registers the application. Both workers end in Success or Fail, which update the progress bar
 * and raise the InstallSuccess or InstallFailed callback. Every log helper writes to the console
 * and, unless the run is quiet, marshals list updates to the UI thread through Dispatcher.Invoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Serialization;
using Ionic.Zip;
using OpenTap.SmartInstaller;
using Image = OpenTap.SmartInstaller.Image;

namespace OpenTap.Installer.Pages
{
    public partial class Install : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Success calls this at the end of a completed run with no null check, so a handler must
        /// be attached before StartInstall.
        /// </summary>
        public Action InstallSuccess;
        /// <summary>
        /// Fail calls this with the same message it logs as a header, also with no null check.
        /// </summary>
        public Action<string> InstallFailed;

        /// <summary>
        /// All install and uninstall work runs on this thread, so every UI change in this class
        /// goes through Dispatcher.Invoke.
        /// </summary>
        private Thread workThread { get; set; }

        public Install()
        {
            InitializeComponent();
            // TopImage.png is resolved against the current working directory. The same directory
            // also serves as a package repository and holds image.TapImage.
            Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(Directory.GetCurrentDirectory(), "TopImage.png")));
        }

        /// <summary>
        /// Returns at once. The IsUninstall flag, read once here, decides which worker runs on the
        /// new thread.
        /// </summary>
        public void StartInstall()
        {
            if (MainWindow.ViewModel.IsUninstall)
            {
                workThread = new Thread(() => UninstallThread());
                workThread.Start();
            }
            else
            {
                workThread = new Thread(() => InstallThread());
                workThread.Start();
            }
        }

        /// <summary>
        /// Each step that calls Fail returns at once, so later steps never run after a failure. Any
        /// exception that no step handles is caught at the end and reported through Fail with its
        /// message and stack trace.
        /// </summary>
        private void InstallThread()
        {
            try
            {
                // StartInstall calls this method only when IsUninstall is false, so the header
                // here reads "Starting installation."
                LogHeader($"Starting {(MainWindow.ViewModel.IsUninstall ? "uninstallation" : "installation")}.");

                // Install or upgrade .Net 4.8...
                if (!WindowsRegistryHelper.IsNet48Installed())
                {
                    // An offline installer in the working directory is preferred, and the web
                    // installer is used otherwise. Both get the same /passive /promptrestart
                    // arguments, which show progress and ask before a reboot.
                    LogHeader($"Installing .NET 4.8 Framework. This can take a while...");
                    int exitCode;
                    if (File.Exists(Constants.DOTNET48_OFFLINE_INSTALLER))
                        exitCode = ProcessHelpers.Exec(Constants.DOTNET48_OFFLINE_INSTALLER, $"/passive /promptrestart", logStdout, null);
                    else
                        exitCode = ProcessHelpers.Exec(Constants.DOTNET48_WEB_INSTALLER, $"/passive /promptrestart", logStdout, null);

                    // Net48 on some versions of windows require kb4474419 to be installed. Only Win7 SP1, Win2008 R2, Win2008, Vista SP2
                    // Not required on Win 8.1, Win10, Win Server 2012, Win Server 2012 R2, Win Server 2016, Win Server 2019
                    var windowsVersion = Environment.OSVersion.Version;
                    // Version(6,2) compares major and minor numbers, so only systems older than
                    // Windows 8 match. For example, 6.1.7601 is less than 6.2 and is tested for
                    // the update, while 10.0 skips this branch.
                    if (exitCode != 0 && windowsVersion < new Version(6,2) && !WindowsRegistryHelper.IsKbInstalled("kb4474419"))
                    {
                        string message = $"Failed to install .NET 4.8 Framework exit code: {exitCode}.\n\nThis could be caused by missing Windows Patch KB4474419.";
                        LogError(message);
                        LogInfo("Try installing Windows KB4474419 Chain Update.");
                        LogInfo("x64:");
                        LogInfo("http://download.windowsupdate.com/c/msdownload/update/software/secu/2019/09/windows6.1-kb4474419-v3-x64_b5614c6cea5cb4e198717789633dca16308ef79c.msu");
                        LogInfo("x86:");
                        LogInfo("http://download.windowsupdate.com/c/msdownload/update/software/secu/2019/09/windows6.1-kb4474419-v3-x86_0f687d50402790f340087c576886501b3223bec6.msu");
                        // In quiet mode no dialog is shown. Whatever the user answers, Fail is
                        // reached afterwards.
                        if(!MainWindow.ViewModel.IsQuiet && System.Windows.Forms.MessageBox.Show(message + "\nDo you want to download this update?", "Failed to install .NET 4.8.", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // The update is saved next to the installer executable and is only
                            // downloaded, not run.
                            string updatefile = Path.Combine(Path.GetDirectoryName(MainWindow.ViewModel.InstallerPath), "kb4474419.msu");
                            LogInfo("Downloading Windows KB4474419 Chain Update to '" + updatefile + "'.");
                            WebClient client = new WebClient();
                            // IntPtr.Size is 8 only in a 64-bit process, so the package is chosen
                            // by the bitness of this process.
                            client.DownloadFile(IntPtr.Size == 8 
                                    ? "http://download.windowsupdate.com/c/msdownload/update/software/secu/2019/09/windows6.1-kb4474419-v3-x64_b5614c6cea5cb4e198717789633dca16308ef79c.msu" 
                                    : "http://download.windowsupdate.com/c/msdownload/update/software/secu/2019/09/windows6.1-kb4474419-v3-x86_0f687d50402790f340087c576886501b3223bec6.msu",
                                updatefile);
                        }
                        // This failure ends the run, whether or not the update was downloaded.
                        Fail("Please install the Windows Patch and try running this installer again.");
                        return;
                    }
                    // A non-zero exit code on newer Windows, or when the update is already
                    // present, ends the run here with the generic message.
                    if (exitCode != 0)
                    {
                        Fail($"Failed to install .NET 4.8 Framework exit code: {exitCode}.");
                        return;
                    }

                    LogInfo("Successfully installed .NET 4.8 Framework.");  
                }


                // The check targets the architecture the user chose: true is passed only for X86.
                if (!WindowsRegistryHelper.IsNet6Installed(MainWindow.ViewModel.InstallationOption == InstallationOption.X86))
                {
                    // This is a relative path resolved against the working directory. A missing
                    // file is downloaded to this same path, so a later run finds it and skips the
                    // download.
                    var filename = MainWindow.ViewModel.InstallationOption == InstallationOption.X86 ? Constants.DOTNET6_X86_OFFLINE_INSTALLER : Constants.DOTNET6_X64_OFFLINE_INSTALLER;
                    if (!File.Exists(filename))
                    {
                        const string x64RuntimeUrl = "https://download.visualstudio.microsoft.com/download/pr/bf058765-6f71-4971-aee1-15229d8bfb3e/c3366e6b74bec066487cd643f915274d/windowsdesktop-runtime-6.0.1-win-x64.exe";
                        const string x86RuntimeUrl = "https://download.visualstudio.microsoft.com/download/pr/7977218c-1a01-4b69-a8ec-9d9311a6de5b/4c74f995295be78a9ebe1d5fede8f7f3/windowsdesktop-runtime-6.0.1-win-x86.exe";

                        LogHeader($"Downloading .NET 6. This can take a while...");
                        string dotnetrtURL = MainWindow.ViewModel.InstallationOption == InstallationOption.X86
                            ? x86RuntimeUrl
                            : x64RuntimeUrl;

                        try
                        {
                            var client = new WebClient();
                            client.DownloadFile(dotnetrtURL, filename);
                        }
                        catch (WebException ex)
                        {
                            // Received an unexpected EOF or 0 bytes from the transport stream.
                            string targetErrorMessage =
                                "Received an unexpected EOF or 0 bytes from the transport stream.";
                            // The download is retried once, and only when the inner IOException
                            // carries this exact message. The OR adds TLS 1.2 and 1.1 to the
                            // process-wide protocol set and keeps the protocols already enabled.
                            // If the retry fails, it propagates to the outer catch. Any other
                            // WebException is rethrown with its original stack.
                            if (ex.InnerException is IOException io && io.Message.Contains(targetErrorMessage))
                            {
                                // Older systems may default to TLS versions the server no longer accepts.
                                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                                var client = new WebClient();
                                client.DownloadFile(dotnetrtURL, filename);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }

                    LogHeader($"Installing .NET 6. This can take a while...");
                    // /norestart stops the runtime installer from rebooting in the middle of this
                    // installation.
                    var code = ProcessHelpers.Exec(filename, "/passive /norestart", logStdout, null);
                    if (code != 0)
                    {
                        Fail($"Failed to install .NET 6 exit code: {code}.");
                        return;
                    }
                    LogInfo("Successfully installed .NET 6.");
                }

                // On Windows older than 6.2 without this update, the run always stops after the
                // optional download, even though the message calls the problem possible.
                if (Environment.OSVersion.Version < new Version(6,2) && !WindowsRegistryHelper.IsKbInstalled("kb2999226"))
                {
                    string message = "Windows KB2999226 Update for Universal C Runtime is not installed. This could cause issues running OpenTAP.";
                    LogError(message);
                    LogInfo("Try installing Windows KB2999226 Chain Update.");
                    LogInfo("x64:");
                    LogInfo("https://download.microsoft.com/download/1/1/5/11565A9A-EA09-4F0A-A57E-520D5D138140/Windows6.1-KB2999226-x64.msu");
                    LogInfo("x86:");
                    LogInfo("https://download.microsoft.com/download/4/F/E/4FE73868-5EDD-4B47-8B33-CE1BB7B2B16A/Windows6.1-KB2999226-x86.msu");
                    if (!MainWindow.ViewModel.IsQuiet && System.Windows.Forms.MessageBox.Show(message + "\nDo you want to download this update?", "Missing Update for Universal C Runtime.", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        string updatefile = Path.Combine(Path.GetDirectoryName(MainWindow.ViewModel.InstallerPath), "KB2999226.msu");
                        LogInfo("Downloading Windows KB2999226 Chain Update to '" + updatefile + "'.");
                        WebClient client = new WebClient();
                        client.DownloadFile(IntPtr.Size == 8 
                                ? "https://download.microsoft.com/download/1/1/5/11565A9A-EA09-4F0A-A57E-520D5D138140/Windows6.1-KB2999226-x64.msu" 
                                : "https://download.microsoft.com/download/4/F/E/4FE73868-5EDD-4B47-8B33-CE1BB7B2B16A/Windows6.1-KB2999226-x86.msu",
                            updatefile);
                    }
                    Fail("Please install the Windows Patch and try running this installer again.");
                    return;
                }

                // Remove existing installation...
                if (MainWindow.ViewModel.ExistingInstallation != null && MainWindow.ViewModel.ExistingInstallation.Type != ExistingInstallation.ExistingInstallationType.SMARTINSTALLER)
                {
                    // Remove existing installation key since it is overwritten later.
                    LogHeader("Removing existing installation ('" + MainWindow.ViewModel.ExistingInstallation.Location + "').");
                    // Only the registry key is touched here. Deleting files is left to the
                    // CleanInstall step below.
                    MainWindow.ViewModel.ExistingInstallation.RemoveInstallationKey();
                }

                // Remove existing installation...
                if (MainWindow.ViewModel.CleanInstall)
                {
                    // Directory.Exists returns false for null, so cleaning is skipped when no
                    // existing installation is known.
                    if (Directory.Exists(MainWindow.ViewModel.ExistingInstallation?.Location))
                    {
                        LogHeader("Cleaning installation: '" + MainWindow.ViewModel.ExistingInstallation?.Location + "'");
                        try
                        {
                            // A non-zero exit code is only logged, and the folder is deleted
                            // anyway. An exception from either step is logged and the installation
                            // continues.
                            int code = UninstallAllPackages();
                            if (code != 0)
                            {
                                LogHeader($"Uninstall failed with exit code: {code}. Installation will continue in spite of errors.");
                            }
                            System.IO.Directory.Delete(MainWindow.ViewModel.ExistingInstallation?.Location, true);
                        }
                        catch (Exception ex)
                        {
                            LogError("Failed to completely remove existing installation: " + MainWindow.ViewModel.ExistingInstallation?.Location);
                            LogInfo(ex.Message);
                            LogInfo("Trying to install anyway.");
                            // The full exception, with its stack trace, goes only to the console.
                            // The UI shows just the message.
                            Console.WriteLine(ex);
                        }
                    }
                }

                // Create destination directory if it does not exists...
                if (!Directory.Exists(MainWindow.ViewModel.Destination))
                {
                    LogInfo("Creating directory: '" + MainWindow.ViewModel.Destination + "'");
                    Directory.CreateDirectory(MainWindow.ViewModel.Destination);
                }

                // Ensure every user can read and run the installation...
                LogHeader("Setting permission for installation.");
                // Returns false when either access rule could not be applied. The ACL is then left
                // unchanged on disk.
                if (!SetDirectoryPermission(MainWindow.ViewModel.Destination))
                {
                    Fail("Could not set the right permission for installation.");
                    return;
                }

                // image with packages that should be installed...
                var image = new Image {Packages = new List<PackageSpecifier>(), Repositories = new List<string> {Directory.GetCurrentDirectory(), MainWindow.ViewModel.Destination}};
                image.Repositories.AddRange(MainWindow.Configuration.AdditionalRepositories);


                // Install OpenTAP...
                if (MainWindow.ViewModel.KeepExisting == false && MainWindow.ViewModel.InstallationOption != InstallationOption.NoTap)
                {
                    // The enum name of InstallationOption serves as the architecture string,
                    // compared without case. The entry's Version and Architecture are read only
                    // when the package file has to be downloaded.
                    var opentap = MainWindow.Configuration.OpenTap.FirstOrDefault(o => o.Architecture.Equals(MainWindow.ViewModel.InstallationOption.ToString(), StringComparison.OrdinalIgnoreCase));

                    // Download OpenTAP if it is needed...
                    var tappackage = Path.Combine("opentap",MainWindow.ViewModel.InstallationOption.ToString(), "opentap.TapPackage");
                    if (File.Exists(tappackage) == false)
                    {
                        LogInfo("Downloading OpenTAP");
                        EnsureDirectory(tappackage);
                        WebClient client = new WebClient();
                        // The configured version is URL-escaped and the architecture is inserted
                        // as configured.
                        client.DownloadFile($"https://packages.opentap.io/3.0/DownloadPackage/OpenTAP?OS=Windows&version={Uri.EscapeDataString(opentap.Version)}&Architecture={opentap.Architecture}", tappackage);
                    }

                    LogInfo("Unzipping OpenTAP");
                    using (ZipFile zipfile = ZipFile.Read(tappackage))
                    {
                        // Because ExtractAll passes InvokeExtractProgressEvent, every entry that
                        // would replace an existing file reaches this handler. The handler decides
                        // for each file whether to overwrite it.
                        zipfile.ExtractProgress += (sender, args) =>
                        {
                            if (args.EventType == ZipProgressEventType.Extracting_ExtractEntryWouldOverwrite)
                            {
                                try
                                {
                                    // it might happen that opentap exe cannot be overwritten because it is used.
                                    // this is a hack work-around
                                    using (File.Open(Path.Combine(args.ExtractLocation, args.CurrentEntry.FileName), FileMode.Open))
                                    {
                                        args.CurrentEntry.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                                    }
                                }
                                catch
                                {
                                    LogError($"Could not unzip '{args.CurrentEntry.FileName}', file might be in use.");
                                    // A locked file keeps its old content and is logged, and
                                    // extraction goes on with the remaining entries.
                                    args.CurrentEntry.ExtractExistingFile = ExtractExistingFileAction.DoNotOverwrite;
                                }
                            }
                        };
                        zipfile.ExtractAll(MainWindow.ViewModel.Destination, ExtractExistingFileAction.InvokeExtractProgressEvent);
                    }
                }

                // get all the selected options...
                var selectedOptions = MainWindow.ViewModel.OptionGroups.SelectMany(g => g.Options).Where(o => o.Checked).Select(o => o.Option.Name).ToList();

                // Construct the image with the right packages and actions to execute...
                var embeds = EmbeddingExtractor.GetEmbeddedData(MainWindow.ViewModel.InstallerPath);
                foreach (var embed in embeds.Keys)
                    selectedOptions.Add($"$({embed})");


                var filteredInstallList = new List<OpenTap.SmartInstaller.Install>();
                // filter the "Install" elements based on the options and current architecture...
                foreach (var install in MainWindow.Configuration.Install)
                {
                    // Entries without an Option are always included. The rest are included only
                    // when the parsed expression matches the selected names.
                    if (install.Option == null)
                        filteredInstallList.Add(install);
                    else if (OptionParser.ParseString(install.Option).Matches(new HashSet<string>(selectedOptions)))
                        filteredInstallList.Add(install);
                }

                // get actions, packages and files from the filtered "Install" list...
                if (filteredInstallList.Any())
                {
                    // Three kinds of package specifier are kept: those with no architecture, those
                    // marked anycpu in any case, and those whose architecture equals the chosen
                    // option ignoring case. For example, "x86" is kept under X86, while "x64" is
                    // dropped.
                    var list = filteredInstallList.SelectMany(i => i.PackageSpecifiers).Where(p => p.Architecture == null || p.Architecture.ToLowerInvariant() == "anycpu" || string.Equals(p.Architecture, MainWindow.ViewModel.InstallationOption.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
                    image.Packages.AddRange(list);
                }

                // Create image...
                using (FileStream fs = System.IO.File.Open("image.TapImage", System.IO.FileMode.Create))
                    new XmlSerializer(typeof(Image)).Serialize(fs, image);

                // Install packages...
                if (image.Packages.Any())
                {
                    // tap.exe is taken from the destination and runs with the destination as its
                    // working directory, so the image path is made absolute. UninstallAllPackages
                    // applies an empty image with the same command but without --merge.
                    LogHeader("Installing Packages");
                    int code = ProcessHelpers.Exec(Path.Combine(MainWindow.ViewModel.Destination, "tap.exe"), "image install \"" + Path.Combine(Directory.GetCurrentDirectory(), "image.TapImage") + "\" --merge --non-interactive", logStdout, MainWindow.ViewModel.Destination);
                    if (code != 0)
                    {
                        Fail($"Installing packages failed with exit code: {code}.");
                        return;
                    }
                }

                // Copy files...
                if (filteredInstallList.Any())
                {
                    // copy all files...
                    foreach (var file in filteredInstallList.SelectMany(i => i.Files).ToList())
                    {
                        // file.Path is taken relative to the destination. A rooted path is
                        // returned unchanged by Path.Combine, and existing targets are
                        // overwritten.
                        string targetFile = Path.Combine(MainWindow.ViewModel.Destination, file.Path);
                        EnsureDirectory(targetFile);
                        File.Copy(file.SourcePath, targetFile, true);
                    }
                }

                // Execute actions...
                var first = true;
                // The first flag makes the header appear once, and only when at least one action
                // exists.
                foreach (var install in filteredInstallList)
                {
                    foreach (var action in install.Actions)
                    {
                        if (first)
                        {
                            LogHeader("Executing Actions");
                            first = false;
                        }

                        // Embed tokens in the arguments are replaced before environment variables
                        // are expanded, so %VAR% text inside an embed value is expanded too. For
                        // example, "--file $(key)" becomes "--file " followed by that embed's
                        // value.
                        string exe = System.Environment.ExpandEnvironmentVariables(action.Executable);
                        string args = action.Arguments;
                        foreach (var embed in embeds)
                        {
                            args = args.Replace($"$({embed.Key})", embed.Value);
                        }
                        args = Environment.ExpandEnvironmentVariables(args);

                        // A relative executable is resolved against the destination only when that
                        // file exists there. Otherwise it is passed on unchanged.
                        if (!Path.IsPathRooted(exe) && File.Exists(Path.Combine(MainWindow.ViewModel.Destination, exe)))
                            exe = Path.Combine(MainWindow.ViewModel.Destination, exe);

                        LogInfo($"Executing: {action.Executable} {args}");
                        // The exit code of an action is not checked, so a failing action does not
                        // stop the installation.
                        ProcessHelpers.Exec(exe, args, logStdout, MainWindow.ViewModel.Destination);
                    }
                }

                // Write install registry key...
                WindowsRegistryHelper.RegisterApplication(MainWindow.Configuration, MainWindow.ViewModel);

                // Registration has run before this point, so the completion message follows the
                // registry write.
                Success("Installation completed.");
            }
            catch (Exception e)
            {
                // InstallFailed fires before the message and stack trace are added to the log.
                Fail("Failed to install: " + e.Message);
                LogError(e.Message);
                LogInfo(e.StackTrace);
            }
        }

        /// <summary>
        /// Writes an image with no packages, plus the public package server as a repository, and
        /// applies it with tap.exe from the destination. tap.exe runs in the existing
        /// installation's folder, which must be non-null. It overwrites the same image.TapImage
        /// that InstallThread rewrites later, and it returns tap.exe's exit code.
        /// </summary>
        private int UninstallAllPackages()
        {
            // image with packages that should be installed...
            var image = new Image { Packages = new List<PackageSpecifier>(), Repositories = new List<string> { Directory.GetCurrentDirectory(), MainWindow.ViewModel.Destination, @"https://packages.opentap.io"}};
            using (FileStream fs = File.Open("image.TapImage", FileMode.Create))
                new XmlSerializer(typeof(Image)).Serialize(fs, image);

            return ProcessHelpers.Exec(Path.Combine(MainWindow.ViewModel.Destination, "tap.exe"), 
                "image install \"" + 
                 Path.Combine(Directory.GetCurrentDirectory(), "image.TapImage") + 
                 "\" --non-interactive", logStdout, MainWindow.ViewModel.ExistingInstallation.Location);
        }

        /// <summary>
        /// Removes the packages, then the registration, and deletes the folder when CleanInstall is
        /// set. Any exception is written to the console and reported through Fail.
        /// </summary>
        private void UninstallThread()
        {
            try
            {
                // Without a known location there is nothing to uninstall. Outside quiet mode, the
                // user may still drop the stale Add/Remove Programs entry.
                if (MainWindow.ViewModel.ExistingInstallation == null || MainWindow.ViewModel.ExistingInstallation.Location == null)
                {
                    Fail("Could not find any existing installation");
                    if (!MainWindow.ViewModel.IsQuiet && System.Windows.Forms.MessageBox.Show("Do you want to remove it from the Add/Remove Programs?", "Failed to find any existing installation.", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        WindowsRegistryHelper.UnregisterApplication(MainWindow.Configuration);
                        return;
                    }

                    return;
                }

                // remove all packages INCLUDING OpenTAP itself...
                int code = UninstallAllPackages();
                // When package removal fails, the registration stays unless the user agrees to
                // remove it. In quiet mode it always stays.
                if (code != 0)
                {
                    Fail($"Uninstall failed with exit code: {code}.");
                    if(!MainWindow.ViewModel.IsQuiet && System.Windows.Forms.MessageBox.Show("Do you want to remove it from the Add/Remove Programs?", "Failed to find any existing installation.", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        WindowsRegistryHelper.UnregisterApplication(MainWindow.Configuration);
                        return;
                    }

                    return;
                }

                // unregister installation...
                var location = WindowsRegistryHelper.UnregisterApplication(MainWindow.Configuration);

                if (MainWindow.ViewModel.CleanInstall)
                {
                    try
                    {
                        // The delete is recursive. A failure is logged and does not stop the
                        // completion message.
                        System.IO.Directory.Delete(location, true);
                    }
                    catch (Exception e)
                    {
                        LogError("Failed to completely remove existing installation: " + MainWindow.ViewModel.Destination);
                        LogInfo(e.Message);
                        Console.WriteLine(e);
                    }
                }

                Success("Uninstallation completed.");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Fail(e.Message);
            }
        }

        /// <summary>
        /// The progress bar is filled on the UI thread, but InstallSuccess is invoked on the worker
        /// thread, so handlers that touch the UI must marshal themselves.
        /// </summary>
        private void Success(string message)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressBar.IsIndeterminate = false;
                ProgressBar.Value = ProgressBar.Maximum;
            });
            LogHeader(message);
            InstallSuccess();
        }

        /// <summary>
        /// The UI update and header logging sit in a try block with an empty catch. InstallFailed
        /// is then still raised when the dispatcher or logging throws. Like Success, it calls the
        /// callback on the worker thread.
        /// </summary>
        private void Fail(string message)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    ProgressBar.Foreground = System.Windows.Media.Brushes.Red;
                    ProgressBar.IsIndeterminate = false;
                    ProgressBar.Value = ProgressBar.Maximum;
                });
                LogHeader(message);
            }
            catch{ }
            InstallFailed(message);
        }

        /// <summary>
        /// Grants the Everyone SID read and execute rights with two rules in memory, then writes
        /// the ACL once. The Set rule applies to the directory itself with no inheritance and
        /// replaces that SID's existing allow rules. The Add rule is inherit-only, so it reaches
        /// child files and folders but not the directory.
        /// </summary>
        private bool SetDirectoryPermission(string dir)
        {
            // Get a DirectorySecurity object that represents the 
            // current security settings.
            var dSecurity = Directory.GetAccessControl(dir);

            // Add the FileSystemAccessRule to the security settings.
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            // set ACL
            var accessRule = new FileSystemAccessRule(sid,
                                                      FileSystemRights.ReadAndExecute,
                                                      InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow);


            bool modified;
            // If the Set modification reports no change, the method returns before anything is
            // written to disk.
            dSecurity.ModifyAccessRule(AccessControlModification.Set, accessRule, out modified);
            if (!modified)
                return false;

            accessRule = new FileSystemAccessRule(sid,
                FileSystemRights.ReadAndExecute,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
            // The Add rule's result is checked the same way, and the ACL is written only when both
            // rules succeeded.
            dSecurity.ModifyAccessRule(AccessControlModification.Add, accessRule, out modified);

            if (!modified)
                return false;

            // Set the new access settings.
            var ds = new DirectoryInfo(dir);
            ds.SetAccessControl(dSecurity);

            return true;
        }

        /// <summary>
        /// Creates the parent folder of a file path when it is missing. A bare file name such as
        /// "image.TapImage" has an empty directory name and is skipped, as is a whitespace-only
        /// directory name.
        /// </summary>
        private void EnsureDirectory(string filePath)
        {
            // create directory if it does not exists...
            if (!Directory.Exists(Path.GetDirectoryName(filePath)) && !string.IsNullOrEmpty(Path.GetDirectoryName(filePath)))
            {
                if (Path.GetDirectoryName(filePath).All(char.IsWhiteSpace) == false)
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }
        }

        /// <summary>
        /// Records whether the previous output chunk ended in a carriage return, which marks a
        /// progress line meant to be redrawn in place.
        /// </summary>
        private bool LastLogLineHasNoLineBreak = false;

        /// <summary>
        /// Serves as the output callback for ProcessHelpers.Exec. Empty chunks are ignored and
        /// leave the flag unchanged. For example, "10%\r" is appended and sets the flag, "20%\r"
        /// then replaces it, and "Done" replaces it again and clears the flag. Error chunks are
        /// always appended, but they still update the flag.
        /// </summary>
        private void logStdout(bool error, string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                if (error)
                {
                    LogError(s);
                }
                else
                {
                    if (LastLogLineHasNoLineBreak)
                        LogInfoOverwrite(s.TrimEnd());
                    else
                        LogInfo(s.TrimEnd());
                }

                LastLogLineHasNoLineBreak = s.EndsWith("\r");
            }
        }

        /// <summary>
        /// Frames the message with twenty '=' characters on the console. In the UI it also becomes
        /// the status text and a header item in the log.
        /// </summary>
        private void LogHeader(string message)
        {
            Console.WriteLine(new String('=', 20));
            Console.WriteLine(message);
            Console.WriteLine(new String('=', 20));
            if (!MainWindow.ViewModel.IsQuiet)
            {
                var model = new LogMessageModel() { Message = message, IsHeader = true };
                Dispatcher.Invoke(() =>
                {
                    status.Text = "Status: " + message;
                    log.Items.Add(model);
                    log.ScrollIntoView(model);
                });
            }
        }

        /// <summary>
        /// In quiet mode the message goes only to the console and the UI is never touched.
        /// </summary>
        private void LogInfo(string message)
        {
            Console.WriteLine(message);
            if (!MainWindow.ViewModel.IsQuiet)
            {
                var model = new LogMessageModel() { Message = message, IsError = false};
                Dispatcher.Invoke(() =>
                {
                    log.Items.Add(model);
                    log.ScrollIntoView(model);
                });
            }
        }

        /// <summary>
        /// Replaces the last list item instead of appending. logStdout calls this only after a
        /// non-empty chunk was logged, so the list holds at least one item. The console gets the
        /// text without a newline.
        /// </summary>
        private void LogInfoOverwrite(string message)
        {
            Console.Write(message);
            if (!MainWindow.ViewModel.IsQuiet)
            {
                var model = new LogMessageModel() { Message = message, IsError = false };
                Dispatcher.Invoke(() =>
                {
                    log.Items.RemoveAt(log.Items.Count - 1);
                    log.Items.Add(model);
                    log.ScrollIntoView(model);
                });
            }
        }

        /// <summary>
        /// The console color is saved and restored around the red line, so later console output
        /// keeps its color.
        /// </summary>
        private void LogError(string message)
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(message);
            Console.ForegroundColor = color;
            if (!MainWindow.ViewModel.IsQuiet)
            {
                var model = new LogMessageModel() { Message = message, IsError = true };
                Dispatcher.Invoke(() =>
                {
                    log.Items.Add(model);
                    log.ScrollIntoView(model);
                });
            }
        }

        private void CommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.ListView)?.SelectedItems is IList items)
            {
                int[] indices = new int[items.Count];
                for (int i = 0; i < items.Count; i++)
                    indices[i] = log.Items.IndexOf(items[i]);

                Array.Sort(indices);
                String[] lines = indices.Distinct()
                    .Where(o => o != -1).Select(o => log.Items[o] as LogMessageModel)
                    .Where(m => m?.Message != null).Select(m => m.Message)
                    .ToArray();

                System.Windows.Forms.Clipboard.SetText(string.Join(Environment.NewLine, lines));
            }
        }

        private void CommandBinding_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copying is enabled when the first selected item is a log message with text. Later
            // items in the selection are not checked here.
            e.CanExecute = (sender as System.Windows.Controls.ListView)?.SelectedItem is LogMessageModel m && m.Message != null;
        }
    }
}
