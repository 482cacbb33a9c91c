/*
 * Backs the page where the user filters and ticks features and picks an install folder. The group
 * list is built once, and the visible groups are rebuilt when the search text or selected group
 * changes. A tick on any feature re-asks NextCommand through PropertyChanged, which Dispose
 * unsubscribes. The folder is validated on each change but reaches the install folder handler only
 * when Next runs, so Back and Cancel leave the handler's path as it was.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Localization;

namespace EmbeddedUI.ViewModels
{
    /// <summary>
    /// The page where the user selects the device DTMs and the install folder.
    /// </summary>
    public partial class SelectProductPageViewModel : ObservableObject, IDisposable
    {
        private readonly IFeatureProvider _featureProvider;
        private readonly IInstallFolderHandler _installFolderHandler;
        private readonly IInstallFolderValidator _installFolderValidator;
        private readonly IFolderBrowserDialogService _folderBrowserDialogService;
        private readonly INavigationService _navigationService;
        private readonly IStringLocalizer _stringLocalizer;
        private bool _isInstallFolderValid;

        [ObservableProperty]
        private string _searchText = string.Empty;

        [ObservableProperty]
        private string _selectedGroup;

        [ObservableProperty]
        private IReadOnlyList<IGrouping<string, Feature>> _featureGroups;

        [ObservableProperty]
        private string _installFolder;

        [ObservableProperty]
        private string _installFolderError;

        public SelectProductPageViewModel(IFeatureProvider featureProvider, IInstallFolderHandler installFolderHandler, IInstallFolderValidator installFolderValidator, IFolderBrowserDialogService folderBrowserDialogService, INavigationService navigationService, IStringLocalizer stringLocalizer)
        {
            _featureProvider = featureProvider;
            _installFolderHandler = installFolderHandler;
            _installFolderValidator = installFolderValidator;
            _folderBrowserDialogService = folderBrowserDialogService;
            _navigationService = navigationService;
            _stringLocalizer = stringLocalizer;

            // The first entry stands for all groups.
            Groups = new[] { stringLocalizer["SelectProduct_AllGroups"].Value }
                .Concat(featureProvider.Features.Select(x => x.Group).Distinct())
                .ToList();
            // Set through the field to skip the change handler, so the rebuild happens once, at
            // the end. Groups keep the order in which features first name them.
            _selectedGroup = Groups[0];

            // Next depends on the selection, which the check boxes change on the features.
            foreach (var feature in featureProvider.Features)
            {
                feature.PropertyChanged += OnFeaturePropertyChanged;
            }

            // Also set through the field, so the validation below runs once, by an explicit call.
            _installFolder = installFolderHandler.Path;
            ValidateInstallFolder();
            // Must come after Groups and the selected group are set, since the filter compares
            // against Groups[0].
            UpdateFeatureGroups();
        }

        public IReadOnlyList<string> Groups { get; }

        public string SearchLabelText => _stringLocalizer["SelectProduct_Search"];

        public string InstallFolderLabelText => _stringLocalizer["SelectProduct_InstallFolder"];

        public string BrowseText => _stringLocalizer["Button_Browse"];

        public string NextText => _stringLocalizer["Button_Next"];

        public string BackText => _stringLocalizer["Button_Back"];

        public string CancelText => _stringLocalizer["Button_Cancel"];

        public void Dispose()
        {
            // Reads Features again; with FeatureProvider that is the cached list, so the handlers
            // come off the same objects.
            foreach (var feature in _featureProvider.Features)
            {
                feature.PropertyChanged -= OnFeaturePropertyChanged;
            }
        }

        partial void OnSearchTextChanged(string value) => UpdateFeatureGroups();

        partial void OnSelectedGroupChanged(string value) => UpdateFeatureGroups();

        partial void OnInstallFolderChanged(string value) => ValidateInstallFolder();

        private void OnFeaturePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NextCommand.NotifyCanExecuteChanged();
        }

        private void ValidateInstallFolder()
        {
            _isInstallFolderValid = _installFolderValidator.Validate(InstallFolder, out var reason);
            // The validator's reason replaces the error text on every call, valid or not.
            InstallFolderError = reason;
            NextCommand.NotifyCanExecuteChanged();
        }

        private void UpdateFeatureGroups()
        {
            // Example: group Tools and search flow keep features in Tools whose titles contain
            // flow in any case; the all-groups entry skips the group test, an empty search keeps
            // every title, and groups with no match disappear.
            FeatureGroups = _featureProvider.Features
                .Where(x => SelectedGroup == Groups[0] || x.Group == SelectedGroup)
                .Where(x => x.Title.Contains(SearchText ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                .GroupBy(x => x.Group)
                .ToList();
        }

        /// <summary>
        /// Counts every feature, including ones the filter hides, so a hidden tick still enables
        /// Next.
        /// </summary>
        private bool CanNext() => _isInstallFolderValid && _featureProvider.Features.Any(x => x.IsSelected);

        [RelayCommand(CanExecute = nameof(CanNext))]
        private async Task NextAsync()
        {
            // The folder is committed only here, after CanNext held, and before navigating so the
            // next page sees it.
            _installFolderHandler.Path = InstallFolder;
            await _navigationService.NavigateTo("page:summary");
        }

        [RelayCommand]
        private Task BackAsync() => _navigationService.NavigateBack();

        [RelayCommand]
        private void Browse()
        {
            // A cancelled dialog leaves the folder unchanged; a chosen path goes through
            // InstallFolder and so is validated.
            var (isInvoked, selectedPath) = _folderBrowserDialogService.ShowDialog(InstallFolder);
            if (isInvoked)
            {
                InstallFolder = selectedPath;
            }
        }

        [RelayCommand]
        private void Cancel()
        {
            // The window's closing handler asks whether to cancel the setup.
            _navigationService.Close();
        }
    }
}
