// The installer's start (005_OpenTapInstaller): the configuration file that ships beside it, and the
// view model the App builds from it and the command line, which looks for an existing installation.
using System;
using System.IO;
using System.Linq;
using OpenTap.Installer;
using Xunit;

namespace Tests.Installer
{
    /// <summary>
    /// Builds InstallerViewModel from the sample configuration and checks what it reads. Tests that
    /// build the view model first replace ID with a fresh upper-case GUID, so the result does not
    /// depend on what the machine running them has installed.
    /// </summary>
    public class InstallerStartTests
    {
        /// <summary>
        /// Each test loads its own copy and may then change ID or the OpenTap list, so one test's
        /// edits do not carry into another.
        /// </summary>
        private static InstallerConfiguration Sample()
        {
            // The sample is copied to the output beside the installer, and from there beside the tests.
            return InstallerConfiguration.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, InstallerConfiguration.FileName));
        }

        /// <summary>
        /// Reads the sample file and checks each section: the identity and names, the extra
        /// repository, both OpenTAP packages, the single option group, and the two Install entries
        /// with their packages and actions.
        /// </summary>
        [Fact]
        public void SampleConfiguration_ReadsEveryPart()
        {
            var configuration = Sample();

            Assert.Equal("3F2B8C1E-5D4A-4E7B-9A61-2C8D0E4F7B15", configuration.ID);
            Assert.Equal(("Example Test Station", "Example Company", "https://www.example.com/"), (configuration.Name, configuration.Publisher, configuration.URL));
            Assert.Equal(("Example Test Station", "EULA.rtf"), (configuration.DefaultInstallDir, configuration.EULA));
            Assert.Equal(new[] { "https://packages.opentap.io" }, configuration.AdditionalRepositories);
            // Joining architecture, version and name with "|" lets a single Equal compare every
            // entry's fields in file order. The double backslashes are C# escapes for single
            // backslashes in the path.
            Assert.Equal(new[] { "x64|9.21.1|opentap\\X64\\opentap.TapPackage", "x86|9.21.1|opentap\\X86\\opentap.TapPackage" },
                configuration.OpenTap.Select(o => o.Architecture + "|" + o.Version + "|" + o.Name));
            Assert.Equal("Features", configuration.OptionGroups.Single().Name);
            Assert.Equal("Examples", configuration.OptionGroups.Single().Options.Single().Name);

            // The two expressions split on Examples. The first entry is chosen when Examples or
            // embedded license data is selected. The second is chosen for license data without
            // Examples.
            Assert.Equal(new[] { "Examples | $(license)", "$(license) & !Examples" }, configuration.Install.Select(i => i.Option));
            Assert.Equal(new[] { "Demonstration|9.21.1|AnyCPU", "Editor|9.21.1|x64" },
                configuration.Install.SelectMany(i => i.PackageSpecifiers).Select(p => p.Name + "|" + p.Version + "|" + p.Architecture));
            Assert.Empty(configuration.Install[0].Actions);
            var action = configuration.Install[1].Actions.Single();
            // The $(license) placeholder is still literal text in Arguments after loading.
            Assert.Equal(("%SystemRoot%\\System32\\cmd.exe", "/c echo $(license)> license.txt"), (action.Executable, action.Arguments));
            Assert.Empty(configuration.Install.SelectMany(i => i.Files));
        }

        [Fact]
        public void Start_WithNoInstallationInRegistry_ReadsSwitchesAndPicksDefaults()
        {
            var configuration = Sample();
            // An ID no registry holds: neither a smart-installer nor an Inno entry exists for it.
            configuration.ID = Guid.NewGuid().ToString().ToUpperInvariant();

            // Both switches are passed in one argument array, and each one sets its own flag.
            var model = new InstallerViewModel(new[] { "--uninstall", "--quiet" }, configuration);

            Assert.True(model.IsUninstall);
            Assert.True(model.IsQuiet);
            Assert.Null(model.ExistingInstallation);
            // With ExistingInstallation null, neither KeepExisting nor CleanInstall is set.
            Assert.False(model.KeepExisting);
            Assert.False(model.CleanInstall);
            // The expected values come from the running machine, so the test holds on both 32-bit
            // and 64-bit systems.
            Assert.Equal(Environment.Is64BitOperatingSystem, model.Is64BitSupported);
            Assert.Equal(Environment.Is64BitOperatingSystem ? InstallationOption.X64 : InstallationOption.X86, model.InstallationOption);
            // On either bitness the chosen architecture here lands in "C:\Program Files", joined
            // with DefaultInstallDir.
            Assert.Equal(Path.Combine("C:\\Program Files", "Example Test Station"), model.Destination);
            var option = model.OptionGroups.Single().Options.Single();
            Assert.Equal(("Examples", false), (option.Option.Name, option.Checked));

            // Passing no arguments leaves IsUninstall false.
            Assert.False(new InstallerViewModel(new string[0], configuration).IsUninstall);
        }

        [Fact]
        public void Start_TakesAnArchitectureTheOpenTapEntriesHave_OrNoOpenTap()
        {
            var configuration = Sample();
            configuration.ID = Guid.NewGuid().ToString().ToUpperInvariant();
            // Leaves only the x86 package in the list.
            configuration.OpenTap.RemoveAll(o => o.Architecture == "x64");

            // On a 64-bit machine too: the configuration has no x64 entry.
            var model = new InstallerViewModel(new string[0], configuration);
            Assert.Equal(InstallationOption.X86, model.InstallationOption);
            // On a 64-bit machine an x86 choice moves the destination to the "(x86)" Program Files
            // folder.
            Assert.Equal(Path.Combine(model.Is64BitSupported ? "C:\\Program Files (x86)" : "C:\\Program Files", "Example Test Station"), model.Destination);

            configuration.OpenTap.Clear();
            // With no OpenTAP entries at all, the choice falls to NoTap.
            Assert.Equal(InstallationOption.NoTap, new InstallerViewModel(new string[0], configuration).InstallationOption);
        }
    }
}
