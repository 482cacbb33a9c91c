namespace EmbeddedUI.Services
{
    /// <summary>
    /// The folder the library is installed to.
    /// </summary>
    public interface IReadOnlyInstallFolder
    {
        string Path { get; }
    }

    /// <summary>
    /// The folder the library is installed to, which the user may change.
    /// </summary>
    public interface IInstallFolderHandler
    {
        string Path { get; set; }
    }
}
