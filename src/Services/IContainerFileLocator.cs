namespace EmbeddedUI.Services
{
    /// <summary>
    /// Locates the DTM container of the setup.
    /// </summary>
    public interface IContainerFileLocator
    {
        /// <summary>
        /// Gets the container folder in the bundle's source folder.
        /// </summary>
        string GetSourceContainerPath();

        /// <summary>
        /// Gets where the container goes under the install folder.
        /// </summary>
        string GetTargetContainerPath(string sourcePath);
    }
}
