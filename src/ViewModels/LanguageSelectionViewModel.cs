using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.ViewModels
{
    /// <summary>
    /// Lets the user choose the setup's language among the supported ones.
    /// </summary>
    public partial class LanguageSelectionViewModel : ObservableObject
    {
        public const string Route = "page:language";

        private readonly WixLocalizationService _localizationService;
        private readonly INavigationService _navigationService;
        private readonly SetupApplicationInfo _setupApplicationInfo;
        private readonly IStringLocalizer _stringLocalizer;

        public LanguageSelectionViewModel(WixLocalizationService localizationService, INavigationService navigationService, SetupApplicationInfo setupApplicationInfo, IStringLocalizer stringLocalizer)
        {
            _localizationService = localizationService;
            _navigationService = navigationService;
            _setupApplicationInfo = setupApplicationInfo;
            _stringLocalizer = stringLocalizer;
        }

        public IReadOnlyList<CultureInfo> Cultures => _localizationService.SupportedCultures;

        /// <summary>
        /// The setup's current culture; choosing another one makes it the current culture, and the
        /// page's texts and the step bar switch to it at once.
        /// </summary>
        public CultureInfo SelectedCulture
        {
            get => _localizationService.CurrentCulture;
            set
            {
                _localizationService.SetCurrentCulture(value);
                OnPropertyChanged(string.Empty);
                _navigationService.Configure(_setupApplicationInfo.InstallationMode);
            }
        }

        public string TitleText => _stringLocalizer["LanguageSelection_Title"];

        public string NextText => _stringLocalizer["Button_Next"];

        public string CancelText => _stringLocalizer["Button_Cancel"];

        [RelayCommand]
        private Task Next()
        {
            // A help run shows the usage after the language instead of the install pages.
            var route = _setupApplicationInfo.InstallationMode == InstallationMode.Help ? "page:help" : LicenseAgreementViewModel.Route;

            return _navigationService.NavigateTo(route);
        }

        [RelayCommand]
        private void Cancel()
        {
            // The window's closing handler asks whether to cancel the setup.
            _navigationService.Close();
        }
    }
}
