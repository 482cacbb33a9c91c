/*
 * Builds a fresh snapshot of the machine's drives as model objects on every GetDrives call. It
 * copies name, type and readiness from System.IO.DriveInfo, and for ready drives also the format,
 * free and total space, and label. If one ready drive's details cannot be read, a warning is
 * logged and the drive is still added. If enumerating the drives fails, an error is logged and the
 * drives collected so far are returned.
 */
namespace EmbeddedUI.Services
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using EmbeddedUI.Models;
    using Microsoft.Extensions.Logging;
    using DriveInfo = EmbeddedUI.Models.DriveInfo;

    [ExcludeFromCodeCoverage]
    public class DriveInfoProvider
        : IDriveInfoProvider
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Replaced by a new collection on each collect pass, so nothing carries over between
        /// calls.
        /// </summary>
        private Collection<DriveInfo> _drives;

        public DriveInfoProvider(ILogger<DriveInfoProvider> logger)
        {
            _logger = logger;
        }

        public DriveInfo[] GetDrives()
        {
            CollectDriveInformation();

            // Returns a copy, so callers cannot change the stored collection.
            return _drives.ToArray();
        }

        private void CollectDriveInformation()
        {
            _logger.LogDebug("Collecting drive information");

            _drives = new Collection<DriveInfo>();

            try
            {
                foreach (var driveInfo in System.IO.DriveInfo.GetDrives())
                {
                    var drive = new DriveInfo();
                    drive.DriveType = driveInfo.DriveType;
                    drive.IsReady = driveInfo.IsReady;
                    drive.Name = driveInfo.Name;
                    if (drive.IsReady)
                    {
                        // Fields are read in order, so a throw midway leaves the later fields at
                        // their defaults.
                        try
                        {
                            drive.DriveFormat = driveInfo.DriveFormat;
                            drive.AvailableFreeSpace =
                                (ulong)driveInfo.AvailableFreeSpace;
                            drive.TotalSize = (ulong)driveInfo.TotalSize;
                            drive.VolumeLabel = driveInfo.VolumeLabel;
                        }
                        catch (Exception exception)
                        {
                            _logger.LogWarning(exception, exception.Message);
                        }
                    }

                    _drives.Add(drive);
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, exception.Message);
            }
        }
    }
}
