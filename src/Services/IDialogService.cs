/*
 * Shows localized message boxes and returns the user's answer as a bool.
 */
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.Services
{
    public interface IDialogService
    {
        bool YesNoMessageBox(LocalizedString title, LocalizedString message);

        bool OkMessageBox(LocalizedString title, LocalizedString message);
    }
}
