/*
 * Shows the error that LastError held when the page was built; it is copied once, so a later error
 * does not change the text. Title and button texts are looked up on every read, and Close only
 * asks the navigation service to close.
 */
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.ViewModels
{
    /// <summary>
    /// Shows the error that stopped the setup.
    /// </summary>
    public partial class FatalErrorViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IStringLocalizer _stringLocalizer;

        public FatalErrorViewModel(SetupApplicationInfo setupApplicationInfo, INavigationService navigationService, IStringLocalizer stringLocalizer)
        {
            _navigationService = navigationService;
            _stringLocalizer = stringLocalizer;
            ErrorMessage = setupApplicationInfo.LastError;
        }

        public string ErrorMessage { get; }

        public string TitleText => _stringLocalizer["FatalError_Title"];

        public string CloseText => _stringLocalizer["Button_Close"];

        [RelayCommand]
        private void Close()
        {
            _navigationService.Close();
        }
    }
}
