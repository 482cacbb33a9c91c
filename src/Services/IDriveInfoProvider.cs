/*
 * Gives the drives as an array of the app's own DriveInfo.
 */
using EmbeddedUI.Models;

namespace EmbeddedUI.Services
{
    public interface IDriveInfoProvider
    {
        DriveInfo[] GetDrives();
    }
}
