namespace EmbeddedUI.Models
{
    /// <summary>
    /// What the wizard knows of this setup run, shared by the pages and the installer.
    /// </summary>
    public class SetupApplicationInfo
    {
        public string ProductName { get; set; }

        /// <summary>
        /// The bundle's source folder, which holds the DTM container.
        /// </summary>
        public string CurrentDirectory { get; set; }

        public InstallationMode InstallationMode { get; set; }

        public string LastError { get; set; }

        public bool IsCleanup { get; set; }
    }
}
