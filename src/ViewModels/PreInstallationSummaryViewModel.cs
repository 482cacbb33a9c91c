using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.ViewModels
{
    /// <summary>
    /// The summary of the selection and of the space it needs, before the install starts.
    /// </summary>
    public partial class PreInstallationSummaryViewModel
    {
        private readonly IFeatureProvider _featureProvider;
        private readonly INavigationService _navigationService;
        private readonly IStringLocalizer _stringLocalizer;

        public PreInstallationSummaryViewModel(IFeatureProvider featureProvider, IReadOnlyInstallFolder installFolder, IDriveInfoProvider driveInfoProvider, INavigationService navigationService, IStringLocalizer stringLocalizer)
        {
            _featureProvider = featureProvider;
            _navigationService = navigationService;
            _stringLocalizer = stringLocalizer;

            OverviewList = featureProvider.Features.Where(x => x.IsSelected).ToList();
            var requiredSize = OverviewList.Sum(x => x.Size);
            OverviewTotal = new SummaryTotal(stringLocalizer["Summary_Total", OverviewList.Count], OverviewList.Count, requiredSize);

            // The selection is installed to the drive of the install folder.
            var root = Path.GetPathRoot(installFolder.Path);
            InstallDriveList = driveInfoProvider.GetDrives()
                .Where(x => string.Equals(x.Name, root, StringComparison.OrdinalIgnoreCase))
                .Select(x => new InstallDrive(x.Name, requiredSize, x.AvailableFreeSpace))
                .ToList();
        }

        public IReadOnlyList<InstallDrive> InstallDriveList { get; }

        public SummaryTotal OverviewTotal { get; }

        public IReadOnlyList<Feature> OverviewList { get; }

        public string DriveText => _stringLocalizer["Summary_Drive"];

        public string RequiredSizeText => _stringLocalizer["Summary_RequiredSize"];

        public string FreeSizeText => _stringLocalizer["Summary_FreeSize"];

        public string FeatureTitleText => _stringLocalizer["Summary_FeatureTitle"];

        public string FeatureGroupText => _stringLocalizer["Summary_FeatureGroup"];

        public string FeatureSizeText => _stringLocalizer["Summary_FeatureSize"];

        public string InstallText => _stringLocalizer["Button_Install"];

        public string BackText => _stringLocalizer["Button_Back"];

        public string CancelText => _stringLocalizer["Button_Cancel"];

        [RelayCommand]
        private async Task InstallAsync()
        {
            _featureProvider.ApplySelection();
            await _navigationService.NavigateTo("page:Progress");
        }

        [RelayCommand]
        private Task BackAsync() => _navigationService.NavigateBack();

        [RelayCommand]
        private void Cancel()
        {
            // The window's closing handler asks whether to cancel the setup.
            _navigationService.Close();
        }
    }

    /// <summary>
    /// A drive the selection is installed to, with the space it needs there and the space free (bytes).
    /// </summary>
    public record InstallDrive(string Name, long RequiredSize, ulong FreeSize);

    /// <summary>
    /// The number of selected features and their size in bytes, with the localized caption.
    /// </summary>
    public record SummaryTotal(string Text, int Count, long Size);
}
