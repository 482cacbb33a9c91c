/*
 * Holds the licence page's state: the RTF text, read once when the page is built, and IsAccepted,
 * which decides whether NextCommand can run. Next goes to the system validation page, Back to the
 * previous page and Cancel closes. Texts are looked up on every read.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Services;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.ViewModels
{
    /// <summary>
    /// Shows the licence; the setup goes on only once the user accepts it.
    /// </summary>
    public partial class LicenseAgreementViewModel : ObservableObject
    {
        public const string Route = "page:license";

        private readonly INavigationService _navigationService;
        private readonly IStringLocalizer _stringLocalizer;

        /// <summary>
        /// The attribute makes each change of IsAccepted re-ask NextCommand's CanExecute; without
        /// it the command would keep its first answer, false.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        private bool _isAccepted;

        public LicenseAgreementViewModel(IResourceReader resourceReader, INavigationService navigationService, IStringLocalizer stringLocalizer)
        {
            _navigationService = navigationService;
            _stringLocalizer = stringLocalizer;
            LicenseText = resourceReader.ReadAllText("License.rtf");
        }

        /// <summary>
        /// The licence in RTF.
        /// </summary>
        public string LicenseText { get; }

        public string TitleText => _stringLocalizer["License_Title"];

        public string AcceptText => _stringLocalizer["License_Accept"];

        public string BackText => _stringLocalizer["Button_Back"];

        public string NextText => _stringLocalizer["Button_Next"];

        public string CancelText => _stringLocalizer["Button_Cancel"];

        [RelayCommand(CanExecute = nameof(IsAccepted))]
        private Task Next()
        {
            return _navigationService.NavigateTo(SystemValidationPageViewModel.Route);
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
