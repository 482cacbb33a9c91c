namespace EmbeddedUI.Services
{
    // SKELETON: to be written by the services helper.
    public class InstallFolderHandler : IInstallFolderValidator
    {
        public bool Validate(string folder, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }
}
