using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace EmbeddedUI.Services
{
    [ExcludeFromCodeCoverage]
    public class FolderBrowserDialogService : IFolderBrowserDialogService
    {
        /// <summary>
        /// Zeigt einen FolderBrowserDialog an.
        /// </summary>
        /// <param name="selectedPath">Zu wählender Ordner</param>
        /// <returns>Ob ein Ordner ausgewählt wurde, und der ausgewählte Ordner bzw. ein leerer String.</returns>
        public (bool IsInvoked, string SelectedPath) ShowDialog(string selectedPath = null)
        {
            using var dialog = new FolderBrowserDialog
            {
                SelectedPath = selectedPath
            };
            // Cancel or closing the dialog gives false with an empty path, even if a starting path
            // was passed in.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                return (true, dialog.SelectedPath);
            }

            return (false, string.Empty);
        }
    }
}
