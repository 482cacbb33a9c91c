/*
 * Carries a package's progress, the total progress and a message.
 */
namespace EmbeddedUI.Models
{
    public class ProgressUpdateMessage
    {
        public int PackageProgress { get; set; }

        public int TotalProgress { get; set; }

        public string PackageMessage { get; set; }
    }
}
