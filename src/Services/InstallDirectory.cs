namespace EmbeddedUI.Services
{
    /// <summary>
    /// The install folder, kept in the engine variable InstallFolder, so that every instance shares
    /// one state.
    /// </summary>
    public class InstallDirectory : IInstallFolderHandler, IReadOnlyInstallFolder
    {
        private const string InstallFolderVariable = "InstallFolder";

        private readonly GetInstallerProperty _getInstallerProperty;
        private readonly SetInstallerProperty _setInstallerProperty;

        public InstallDirectory(GetInstallerProperty getInstallerProperty, SetInstallerProperty setInstallerProperty)
        {
            _getInstallerProperty = getInstallerProperty;
            _setInstallerProperty = setInstallerProperty;
        }

        public string Path
        {
            get => _getInstallerProperty(InstallFolderVariable);
            set => _setInstallerProperty(InstallFolderVariable, value);
        }
    }
}
