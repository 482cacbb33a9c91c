using System;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Asks the user with a yes/no message box whether to cancel the setup.
    /// </summary>
    public class CancelDialogBox : ICancelDialogBox
    {
        private readonly IDialogService _dialogService;
        private readonly IStringLocalizer _stringLocalizer;

        public CancelDialogBox(IDialogService dialogService, IStringLocalizer stringLocalizer)
        {
            _dialogService = dialogService;
            _stringLocalizer = stringLocalizer;
        }

        public static void DoNothing()
        {
        }

        /// <summary>
        /// Calls <paramref name="cancel"/> when the user answers yes, otherwise
        /// <paramref name="continueInstallation"/>.
        /// </summary>
        /// <param name="showWelcomeInDuringInstallationMessage">The message also says that the setup can be started again.</param>
        public void Show(bool showWelcomeInDuringInstallationMessage, Action cancel, Action continueInstallation)
        {
            var message = showWelcomeInDuringInstallationMessage
                ? _stringLocalizer["CancelDialog_MessageRestart"]
                : _stringLocalizer["CancelDialog_Message"];

            if (_dialogService.YesNoMessageBox(_stringLocalizer["CancelDialog_Title"], message))
            {
                cancel();
            }
            else
            {
                continueInstallation();
            }
        }
    }
}
