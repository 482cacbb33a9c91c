/*
 * Holds one drive's details as plain settable properties with no checks; it shares its name with
 * System.IO.DriveInfo, and the using serves only DriveType.
 */
using System.IO;

namespace EmbeddedUI.Models
{
    /// <summary>
    /// A drive as <see cref="Services.DriveInfoProvider"/> read it.
    /// </summary>
    public class DriveInfo
    {
        public string Name { get; set; }

        public DriveType DriveType { get; set; }

        public bool IsReady { get; set; }

        public string DriveFormat { get; set; }

        public ulong AvailableFreeSpace { get; set; }

        public ulong TotalSize { get; set; }

        public string VolumeLabel { get; set; }
    }
}
