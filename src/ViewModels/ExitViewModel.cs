using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.ViewModels
{
    /// <summary>
    /// The last page: whether the setup succeeded, failed or was cancelled, and whether the
    /// computer must restart.
    /// </summary>
    public partial class ExitViewModel
    {
        private const int UserExitCode = 1602;

        private readonly IInstaller _installer;
        private readonly INavigationService _navigationService;
        private readonly IStringLocalizer _stringLocalizer;

        public ExitViewModel(IInstaller installer, INavigationService navigationService, IStringLocalizer stringLocalizer)
        {
            _installer = installer;
            _navigationService = navigationService;
            _stringLocalizer = stringLocalizer;
        }

        public string TitleText => _stringLocalizer["Exit_Title"];

        public string MessageText
        {
            get
            {
                if (_installer.IsCanceled || _installer.ExitCode == UserExitCode)
                {
                    return _stringLocalizer["Exit_Canceled"];
                }

                return _installer.ExitCode == 0
                    ? _stringLocalizer["Exit_Success"]
                    : _stringLocalizer["Exit_Failed", _installer.ExitCode];
            }
        }

        /// <summary>
        /// After the install, the option keeps a restart the install asked for, or one forced
        /// by the command line.
        /// </summary>
        public bool IsRestartRequired =>
            _installer.InstallerRestartOption == RestartOptions.RestartRequired || _installer.InstallerRestartOption == RestartOptions.PromptAtEnd;

        public string RestartText => _stringLocalizer["Exit_RestartRequired"];

        public string FinishText => _stringLocalizer["Button_Finish"];

        [RelayCommand]
        private void Finish()
        {
            _navigationService.Close();
        }
    }
}
