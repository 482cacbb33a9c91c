/*
 * Gives the help page its title, usage and close texts, each looked up again on every read, so a
 * culture change shows on the next read. Its only command closes through the navigation service,
 * and it keeps no state of its own.
 */
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Services;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.ViewModels
{
    /// <summary>
    /// Shows the setup's command-line usage.
    /// </summary>
    public partial class HelpPageViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IStringLocalizer _stringLocalizer;

        public HelpPageViewModel(INavigationService navigationService, IStringLocalizer stringLocalizer)
        {
            _navigationService = navigationService;
            _stringLocalizer = stringLocalizer;
        }

        public string TitleText => _stringLocalizer["Help_Title"];

        public string UsageText => _stringLocalizer["Help_Usage"];

        public string CloseText => _stringLocalizer["Button_Close"];

        [RelayCommand]
        private void Close()
        {
            _navigationService.Close();
        }
    }
}
