/*
 * Builds the container's source path, a fixed folder under the setup's current directory, and its
 * target, the source's last segment under the install folder; nothing is read from disk.
 */
using System.IO;
using EmbeddedUI.Models;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Locates the DTM container in the bundle's source folder and under the install folder.
    /// </summary>
    public class ContainerHelper : IContainerFileLocator
    {
        private const string ContainerFolderName = "Container";

        private readonly SetupApplicationInfo _setupApplicationInfo;
        private readonly IReadOnlyInstallFolder _installFolder;

        public ContainerHelper(SetupApplicationInfo setupApplicationInfo, IReadOnlyInstallFolder installFolder)
        {
            _setupApplicationInfo = setupApplicationInfo;
            _installFolder = installFolder;
        }

        public string GetSourceContainerPath()
        {
            return Path.Combine(_setupApplicationInfo.CurrentDirectory, ContainerFolderName);
        }

        public string GetTargetContainerPath(string sourcePath)
        {
            // A source ending in a separator has an empty file name, so the target is then the
            // install folder itself.
            return Path.Combine(_installFolder.Path, Path.GetFileName(sourcePath));
        }
    }
}
