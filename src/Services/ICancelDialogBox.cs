using System;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Asks the user whether to cancel the setup.
    /// </summary>
    public interface ICancelDialogBox
    {
        void Show(bool showWelcomeInDuiringInstalltionMessage, Action cancel, Action continueInstallation);
    }
}
