using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.ViewModels
{
    /// <summary>
    /// Runs the installer as soon as the page is created and shows its progress.
    /// </summary>
    public partial class ProgressViewModel : ObservableObject
    {
        private readonly IInstaller _installer;
        private readonly INavigationService _navigationService;
        private readonly ICancelDialogBox _cancelDialogBox;
        private readonly IStringLocalizer _stringLocalizer;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsIndeterminate))]
        private int _totalProgress;

        [ObservableProperty]
        private string _packageMessage;

        public ProgressViewModel(IInstaller installer, INavigationService navigationService, ICancelDialogBox cancelDialogBox, IStringLocalizer stringLocalizer)
        {
            _installer = installer;
            _navigationService = navigationService;
            _cancelDialogBox = cancelDialogBox;
            _stringLocalizer = stringLocalizer;

            // Created here, on the UI thread, so that the reports reach the page on that thread.
            var progress = new Progress<ProgressUpdateMessage>(OnProgress);
            InstallTask = InstallAsync(progress);
        }

        /// <summary>
        /// The running install, which ends after the navigation to the next page (or the window's
        /// close in a passive run).
        /// </summary>
        public Task InstallTask { get; }

        /// <summary>
        /// The installer reports -1 while a package starts, when no percentage is known.
        /// </summary>
        public bool IsIndeterminate => TotalProgress == -1;

        public string CancelText => _stringLocalizer["Button_Cancel"];

        private async Task InstallAsync(IProgress<ProgressUpdateMessage> progress)
        {
            // The page is created while the wizard navigates to it; the install navigates on
            // only after that navigation has finished.
            await Task.Yield();

            try
            {
                await _installer.InstallAsync(progress, _cancellationTokenSource.Token);

                // A passive run shows the progress only: the window closes by itself, and the
                // engine quits with the installer's exit code.
                if (_navigationService.IsPassive)
                {
                    _navigationService.Close();
                }
                else
                {
                    await _navigationService.NavigateTo("page:exit");
                }
            }
            catch (Exception exception)
            {
                await _navigationService.NavigateToErrorPage(exception.Message);
            }
        }

        private void OnProgress(ProgressUpdateMessage message)
        {
            TotalProgress = message.TotalProgress;
            if (message.PackageMessage != null)
            {
                PackageMessage = message.PackageMessage;
            }
        }

        [RelayCommand]
        private void Cancel()
        {
            // The installer cancels the engine at its next progress or message callback.
            _cancelDialogBox.Show(false, _cancellationTokenSource.Cancel, CancelDialogBox.DoNothing);
        }
    }
}
