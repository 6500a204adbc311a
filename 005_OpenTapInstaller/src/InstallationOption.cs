namespace OpenTap.Installer
{
    /// <summary>
    /// None comes first, so it is the default value of this enum.
    /// </summary>
    public enum InstallationOption
    {
        None,
        X64,
        X86
    }
}
