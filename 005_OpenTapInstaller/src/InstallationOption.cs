namespace OpenTap.Installer
{
    /// <summary>
    /// None comes first, so it is the default value of this enum. The name of the value is
    /// written to the registry as "Bitness" and read back with a case-insensitive parse. NoTap
    /// installs no OpenTAP.
    /// </summary>
    public enum InstallationOption
    {
        None,
        X64,
        X86,
        NoTap
    }
}
