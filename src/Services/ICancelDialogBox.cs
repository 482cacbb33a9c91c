using System;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Asks the user whether to cancel the setup.
    /// </summary>
    public interface ICancelDialogBox
    {
        void Show(bool showWelcomeInDuringInstallationMessage, Action cancel, Action continueInstallation);
    }
}
