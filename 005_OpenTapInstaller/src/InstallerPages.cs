namespace OpenTap.Installer
{
    /// <summary>
    /// A list of pages that can be there in the Updater.
    /// </summary>
    public enum InstallerPages
    {
        /// <summary>
        /// The main welcome page. Mandatory first page.
        /// </summary>
        Welcome,

        /// <summary>
        /// The user must accept the license terms to move beyond this page. Optional
        /// </summary>
        License,
        
        /// <summary>
        /// The user must agree to the terms of the privacy statement. Optional
        /// </summary>
        Privacy,

        /// <summary>
        /// The user can choose to keep or remove an existing installation on this page. Optional.
        /// </summary>
        PreOptions,

        /// <summary>
        /// The user can be allowed to remove the installation dir from this page. Optional
        /// </summary>
        Options,

        /// <summary>
        /// The user is allowed to modify the installation dir on this page. Optional.
        /// </summary>
        Destination,

        /// <summary>
        /// The page which displays progress of the upgrade and a confirmation on a successful upgrade.
        /// </summary>
        Install,

        /// <summary>
        /// The page which informs the user of a failed installation.
        /// </summary>
        Failed
    }
}
