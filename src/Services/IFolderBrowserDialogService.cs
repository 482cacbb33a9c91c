/*
 * Shows a folder picker and returns IsInvoked with the selected path.
 */
namespace EmbeddedUI.Services
{
    public interface IFolderBrowserDialogService
    {
        (bool IsInvoked, string SelectedPath) ShowDialog(string selectedPath = null);
    }
}
