namespace EmbeddedUI.Models
{
    /// <summary>
    /// The setup's mode; the files name some modes in more than one way, so those names are aliases.
    /// </summary>
    public enum InstallationMode
    {
        None,
        NoInstallationMode = None,
        Unknown = None,
        I,
        Install = I,
        U,
        Update = U,
        Modify = U,
        Repair,
        RepairMaintenance = Repair,
        CacheDownload,
        Layout = CacheDownload,
        UpdateReplace,
        Uninstall,
        Help,
    }
}
