using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Services;
using EmbeddedUI.Services.SystemValidation;
using EmbeddedUI.ViewModels.SystemValidation;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.ViewModels
{
    /// <summary>
    /// Runs every prerequisite check as soon as the page is created; the setup goes on once all
    /// are done and none failed.
    /// </summary>
    public partial class SystemValidationPageViewModel : ObservableObject
    {
        public const string Route = "page:validation";

        private readonly INavigationService _navigationService;
        private readonly IStringLocalizer _stringLocalizer;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        private bool _isCompleted;

        public SystemValidationPageViewModel(IEnumerable<IPrerequisiteCheck> checks, INavigationService navigationService, IStringLocalizer stringLocalizer)
        {
            _navigationService = navigationService;
            _stringLocalizer = stringLocalizer;

            CheckItems = checks.Select(check => new PrerequisiteCheckViewModel(check)).ToArray();
            ValidationTask = ValidateAsync();
        }

        public IReadOnlyList<PrerequisiteCheckViewModel> CheckItems { get; }

        /// <summary>
        /// The running checks, all at once; it ends when every row shows its result.
        /// </summary>
        public Task ValidationTask { get; }

        public string TitleText => _stringLocalizer["SystemValidation_Title"];

        public string BackText => _stringLocalizer["Button_Back"];

        public string NextText => _stringLocalizer["Button_Next"];

        public string CancelText => _stringLocalizer["Button_Cancel"];

        private async Task ValidateAsync()
        {
            await Task.WhenAll(CheckItems.Select(item => item.RunAsync()));

            IsCompleted = true;
        }

        private bool CanNext()
        {
            return IsCompleted && CheckItems.All(item => item.Status != CheckResultStatus.Failed);
        }

        [RelayCommand(CanExecute = nameof(CanNext))]
        private Task Next()
        {
            return _navigationService.NavigateTo("page:select");
        }

        [RelayCommand]
        private Task Back()
        {
            return _navigationService.NavigateBack();
        }

        [RelayCommand]
        private void Cancel()
        {
            // The window's closing handler asks whether to cancel the setup.
            _navigationService.Close();
        }
    }
}
