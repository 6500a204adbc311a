namespace OpenTap.SmartInstaller
{
    /// <summary>
    /// Constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// This is a small file.
        /// It will download the remaining parts of .NET 4.8 while installing.
        /// It requires an Internet connection and will download 100s of MBs
        /// </summary>
        public const string DOTNET48_WEB_INSTALLER = "ndp48-web.exe";

        /// <summary>
        /// This file contains everything needed to install .NET 4.8 (Version changes over time)
        /// Does not require an Internet connection.
        /// Is a ~100MB executable download.
        /// </summary>
        public const string DOTNET48_OFFLINE_INSTALLER = "ndp48-x86-x64.exe";

        /// <summary>
        /// .NET 6 x86 Runtime
        /// </summary>
        public const string DOTNET6_X86_OFFLINE_INSTALLER = "dotnet6-win-x86.exe";

        /// <summary>
        /// .NET 6 x64 Runtime
        /// </summary>
        public const string DOTNET6_X64_OFFLINE_INSTALLER = "dotnet6-win-x64.exe";
    }
}
