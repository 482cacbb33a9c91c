using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Tells whether a typed or browsed folder can be installed to: a rooted path of valid
    /// characters on a ready drive.
    /// </summary>
    public class InstallFolderHandler : IInstallFolderValidator
    {
        /// <summary>
        /// Characters a Windows path may not hold besides control characters; ':' is allowed only
        /// in the drive.
        /// </summary>
        private const string InvalidCharacters = "\"<>|*?:";

        private readonly IDriveInfoProvider _driveInfoProvider;
        private readonly IStringLocalizer _stringLocalizer;

        public InstallFolderHandler(IDriveInfoProvider driveInfoProvider, IStringLocalizer stringLocalizer)
        {
            _driveInfoProvider = driveInfoProvider;
            _stringLocalizer = stringLocalizer;
        }

        public bool Validate(string folder, out string reason)
        {
            reason = string.Empty;

            if (!Path.IsPathRooted(folder))
            {
                reason = _stringLocalizer["InstallFolder_NotRooted"];
                return false;
            }

            var root = Path.GetPathRoot(folder);

            if (folder.Substring(root.Length).Any(c => c < ' ' || InvalidCharacters.Contains(c)))
            {
                reason = _stringLocalizer["InstallFolder_InvalidCharacters"];
                return false;
            }

            if (!_driveInfoProvider.GetDrives().Any(x => x.IsReady && string.Equals(x.Name, root, StringComparison.OrdinalIgnoreCase)))
            {
                reason = _stringLocalizer["InstallFolder_DriveNotReady", root];
                return false;
            }

            return true;
        }
    }
}
