namespace EmbeddedUI.Services
{
    /// <summary>
    /// Tells whether a folder can be installed to.
    /// </summary>
    public interface IInstallFolderValidator
    {
        /// <summary>
        /// Validates a typed or browsed folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="reason">The localized reason when the folder is not usable; otherwise empty.</param>
        /// <returns><c>true</c> if the folder is usable.</returns>
        bool Validate(string folder, out string reason);
    }
}
