using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.ViewModels
{
    /// <summary>
    /// The first page when the library is already installed: repair, uninstall or modify it.
    /// </summary>
    public partial class MaintenanceViewModel : ObservableObject
    {
        public const string Route = "page:maintenance";

        private readonly INavigationService _navigationService;
        private readonly IStringLocalizer _stringLocalizer;

        public MaintenanceViewModel(INavigationService navigationService, IStringLocalizer stringLocalizer)
        {
            _navigationService = navigationService;
            _stringLocalizer = stringLocalizer;
        }

        public string TitleText => _stringLocalizer["Maintenance_Title"];

        public string RepairText => _stringLocalizer["Maintenance_Repair"];

        public string UninstallText => _stringLocalizer["Maintenance_Uninstall"];

        public string ModifyText => _stringLocalizer["Maintenance_Modify"];

        public string CancelText => _stringLocalizer["Button_Cancel"];

        [RelayCommand]
        private Task Repair()
        {
            _navigationService.Configure(InstallationMode.Repair);

            return _navigationService.NavigateTo("page:Progress");
        }

        [RelayCommand]
        private Task Uninstall()
        {
            _navigationService.Configure(InstallationMode.Uninstall);

            return _navigationService.NavigateTo("page:Progress");
        }

        /// <summary>
        /// A modify run checks the system again and lets the user change the selection.
        /// </summary>
        [RelayCommand]
        private Task Modify()
        {
            _navigationService.Configure(InstallationMode.Modify, isModify: true);

            return _navigationService.NavigateTo(SystemValidationPageViewModel.Route);
        }

        [RelayCommand]
        private void Cancel()
        {
            // The window's closing handler asks whether to cancel the setup.
            _navigationService.Close();
        }
    }
}
