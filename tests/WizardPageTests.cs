/*
 * Tests the wizard's page view models: what each page shows, when its Next command is allowed and
 * where navigation goes after a command. Pages are built with a recording navigation service and a
 * localizer that returns resource keys, so assertions compare the configured modes, the routes
 * visited and whether the window was closed. The validation page is fed tasks the test completes
 * itself, which shows how check results reach CheckItems and gate Next. The cancel test builds
 * each page through a dependency-injection container to show that its Cancel command closes the
 * window without asking a question of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using EmbeddedUI.Services.SystemValidation;
using EmbeddedUI.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Xunit;

namespace EmbeddedUI.Tests;

public class WizardPageTests
{
    /// <summary>
    /// A new instance per test, so the recorded routes and configurations hold only this test's
    /// calls.
    /// </summary>
    private readonly FakeNavigation _navigation = new FakeNavigation();
    private readonly FakeLocalizer _localizer = new FakeLocalizer();

    [Theory]
    [InlineData(InstallationMode.Install, LicenseAgreementViewModel.Route)]
    [InlineData(InstallationMode.Help, "page:help")]
    public async Task ChosenLanguageBecomesCurrentAndNextGoesOn(InstallationMode mode, string route)
    {
        // The setter does nothing because the test only needs the current culture.
        var localization = new WixLocalizationService(AppContext.BaseDirectory, (name, value) => { });
        var page = new LanguageSelectionViewModel(localization, _navigation, new SetupApplicationInfo { InstallationMode = mode }, _localizer);
        // Cultures must contain de-DE exactly once, or Single throws.
        var german = page.Cultures.Single(culture => culture.Name == "de-DE");
        var changed = new List<string>();
        page.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

        page.SelectedCulture = german;
        // Next applies the chosen culture and configures navigation for the mode before moving on.
        await page.NextCommand.ExecuteAsync(null);

        Assert.Equal(german, localization.CurrentCulture);
        // An empty name tells that all the page's texts changed; the mode's steps are built again.
        Assert.Equal(new[] { string.Empty }, changed);
        // One configuration for the setup's mode, with the last value false because this is not a
        // modify run.
        Assert.Equal((mode, false, false), Assert.Single(_navigation.Configured));
        // Install goes to the license page and Help goes to the help page.
        Assert.Equal(new[] { route }, _navigation.Routes);
    }

    [Fact]
    public async Task LicenseNextIsRefusedUntilAccepted()
    {
        // The reader returns "rtf:" plus the file name, so LicenseText shows which file was read.
        var page = new LicenseAgreementViewModel(new FakeResourceReader(), _navigation, _localizer);

        Assert.Equal("rtf:License.rtf", page.LicenseText);
        // Next stays disabled until the licence is accepted; setting IsAccepted makes CanExecute
        // true.
        Assert.False(page.NextCommand.CanExecute(null));

        page.IsAccepted = true;
        Assert.True(page.NextCommand.CanExecute(null));
        await page.NextCommand.ExecuteAsync(null);

        Assert.Equal(new[] { SystemValidationPageViewModel.Route }, _navigation.Routes);
    }

    [Fact]
    public async Task ValidationWithAFailedCheckKeepsNextOff()
    {
        // Stays incomplete until SetResult, which holds the second check in Checking.
        var pending = new TaskCompletionSource<PrerequisiteCheckResult>();
        var page = NewValidationPage(Task.FromResult(PrerequisiteCheckResult.Ok("fine")), pending.Task);

        // Items appear in the order the checks were given.
        Assert.Equal(CheckResultStatus.Checking, page.CheckItems[1].Status);
        // Next stays off while any check is still running.
        Assert.False(page.NextCommand.CanExecute(null));

        pending.SetResult(PrerequisiteCheckResult.Error("broken"));
        // Awaiting ValidationTask ensures the result has been written into the item before the
        // assertions run.
        await page.ValidationTask;

        Assert.Equal((CheckResultStatus.Failed, "broken"), (page.CheckItems[1].Status, page.CheckItems[1].Detail));
        // A Failed check keeps Next off even after validation has ended.
        Assert.False(page.NextCommand.CanExecute(null));
    }

    [Fact]
    public async Task ValidationWithoutFailureLetsNextGoToSelection()
    {
        // Task.Run lets the warning complete on another thread; a warning alone does not block
        // Next.
        var page = NewValidationPage(Task.FromResult(PrerequisiteCheckResult.Ok("fine")), Task.Run(() => PrerequisiteCheckResult.Warning("careful")));

        await page.ValidationTask;

        Assert.Equal(new[] { CheckResultStatus.Ok, CheckResultStatus.Warning }, page.CheckItems.Select(item => item.Status));
        Assert.True(page.NextCommand.CanExecute(null));
        await page.NextCommand.ExecuteAsync(null);
        // Next leads to the product selection page.
        Assert.Equal(new[] { "page:select" }, _navigation.Routes);
    }

    /// <summary>
    /// Repair and Uninstall go straight to progress, while Modify runs validation again with the
    /// modify flag set.
    /// </summary>
    [Theory]
    [InlineData("Repair", InstallationMode.Repair, false, "page:Progress")]
    [InlineData("Uninstall", InstallationMode.Uninstall, false, "page:Progress")]
    [InlineData("Modify", InstallationMode.Modify, true, SystemValidationPageViewModel.Route)]
    public async Task MaintenanceChoiceConfiguresItsModeAndGoesOn(string choice, InstallationMode mode, bool isModify, string route)
    {
        var page = new MaintenanceViewModel(_navigation, _localizer);
        var command = choice switch
        {
            "Repair" => page.RepairCommand,
            "Uninstall" => page.UninstallCommand,
            _ => page.ModifyCommand,
        };

        await command.ExecuteAsync(null);

        Assert.Equal((mode, false, isModify), Assert.Single(_navigation.Configured));
        Assert.Equal(new[] { route }, _navigation.Routes);
    }

    /// <summary>
    /// Code 1602, or the canceled flag, gives Exit_Canceled, and other non-zero codes give
    /// Exit_Failed with the code; the rows show the restart hint for RestartRequired and
    /// PromptAtEnd but not for NoRestart or Suppress.
    /// </summary>
    [Theory]
    [InlineData(0, false, RestartOptions.RestartRequired, "Exit_Success", true)]
    [InlineData(1603, false, RestartOptions.NoRestart, "Exit_Failed:1603", false)]
    [InlineData(1602, false, RestartOptions.PromptAtEnd, "Exit_Canceled", true)]
    [InlineData(0, true, RestartOptions.Suppress, "Exit_Canceled", false)]
    public void ExitPageTellsHowTheSetupEnded(int exitCode, bool isCanceled, RestartOptions restart, string message, bool restartHint)
    {
        var installer = new FakeInstaller { ExitCode = exitCode, IsCanceled = isCanceled, InstallerRestartOption = restart };
        var page = new ExitViewModel(installer, _navigation, _localizer);

        Assert.Equal(message, page.MessageText);
        Assert.Equal(restartHint, page.IsRestartRequired);

        // Finish closes the window.
        page.FinishCommand.Execute(null);
        Assert.True(_navigation.Closed);
    }

    [Fact]
    public void FatalErrorPageShowsTheLastErrorAndCloses()
    {
        // The page shows LastError unchanged.
        var page = new FatalErrorViewModel(new SetupApplicationInfo { LastError = "disk full" }, _navigation, _localizer);

        Assert.Equal("disk full", page.ErrorMessage);
        page.CloseCommand.Execute(null);
        Assert.True(_navigation.Closed);
    }

    [Fact]
    public void HelpPageShowsTheUsageAndCloses()
    {
        var page = new HelpPageViewModel(_navigation, _localizer);

        Assert.Equal("Help_Usage", page.UsageText);
        page.CloseCommand.Execute(null);
        Assert.True(_navigation.Closed);
    }

    /// <summary>
    /// Closing the window is where the setup asks whether to cancel (GalmeRio.OnMainWindowClosing),
    /// so a page's Cancel closes it without a question of its own: with the real cancel dialog
    /// answering No, a page that asked first would stay open.
    /// </summary>
    [Theory]
    [InlineData(typeof(LanguageSelectionViewModel))]
    [InlineData(typeof(LicenseAgreementViewModel))]
    [InlineData(typeof(SystemValidationPageViewModel))]
    [InlineData(typeof(SelectProductPageViewModel))]
    [InlineData(typeof(PreInstallationSummaryViewModel))]
    [InlineData(typeof(MaintenanceViewModel))]
    public void CancelClosesTheWindowWhichAsksTheQuestion(Type pageType)
    {
        // An answer of false is No, so a page that asked first would stay open and Closed would
        // remain false.
        var dialog = new FakeDialogService { Answer = false };
        var ba = new TestBootstrapper();
        // Property writes and reads both go through the bootstrapper's bound engine.
        SetInstallerProperty set = (name, value) => ba.BoundEngine.SetVariableString(name, value, false);
        // ActivatorUtilities resolves page constructor parameters from here, so a new page
        // dependency fails this test until it is registered; each AddSingleton with an
        // implementation type makes its own instance, so the two interfaces get separate
        // InstallDirectory objects.
        var services = new ServiceCollection()
            .AddSingleton<INavigationService>(_navigation)
            .AddSingleton<ICancelDialogBox>(new CancelDialogBox(dialog, _localizer))
            .AddSingleton<IStringLocalizer>(_localizer)
            .AddSingleton<IResourceReader>(new SetupResourceReader(AppContext.BaseDirectory))
            .AddSingleton(new WixLocalizationService(AppContext.BaseDirectory, set))
            .AddSingleton(new SetupApplicationInfo { InstallationMode = InstallationMode.Install })
            .AddSingleton<GalmeRio>(ba)
            .AddSingleton(set)
            .AddSingleton<GetInstallerProperty>(name => ba.BoundEngine.GetVariableString(name))
            .AddSingleton<IFeatureProvider, FeatureProvider>()
            .AddSingleton<IInstallFolderHandler, InstallDirectory>()
            .AddSingleton<IReadOnlyInstallFolder, InstallDirectory>()
            .AddSingleton<IInstallFolderValidator, InstallFolderHandler>()
            .AddSingleton<IDriveInfoProvider, DriveInfoProvider>()
            .AddSingleton<IFolderBrowserDialogService, FolderBrowserDialogService>()
            .AddLogging()
            .BuildServiceProvider();
        // The pages are handled only as Type here, so CancelCommand is read by reflection and cast
        // to IRelayCommand.
        var page = ActivatorUtilities.CreateInstance(services, pageType);

        ((IRelayCommand)pageType.GetProperty("CancelCommand").GetValue(page)).Execute(null);

        Assert.True(_navigation.Closed);
        // Asked still holds its default, so the page put no question to the user.
        Assert.Equal(default, dialog.Asked);
    }

    private sealed class FakeDialogService : IDialogService
    {
        public bool Answer { get; set; }

        /// <summary>
        /// Holds the last question asked; the default value means none was asked.
        /// </summary>
        public (string Title, string Message) Asked { get; private set; }

        public bool YesNoMessageBox(LocalizedString title, LocalizedString message)
        {
            Asked = (title, message);
            return Answer;
        }

        /// <summary>
        /// An OK box is never expected here, so any call throws.
        /// </summary>
        public bool OkMessageBox(LocalizedString title, LocalizedString message) => throw new NotSupportedException();
    }

    private SystemValidationPageViewModel NewValidationPage(params Task<PrerequisiteCheckResult>[] results)
    {
        // Select is lazy, so each enumeration by the page creates new wrappers, but they wrap the
        // same tasks and give the same results.
        var checks = results.Select(result => (IPrerequisiteCheck)new FakeCheck(result));

        return new SystemValidationPageViewModel(checks, _navigation, _localizer);
    }

    private sealed class FakeResourceReader : IResourceReader
    {
        public string ReadAllText(string fileName) => "rtf:" + fileName;
    }

    private sealed class FakeCheck : IPrerequisiteCheck
    {
        private readonly Task<PrerequisiteCheckResult> _result;

        public FakeCheck(Task<PrerequisiteCheckResult> result) => _result = result;

        public LocalizedString Title { get; } = new LocalizedString("Check", "Check");

        /// <summary>
        /// Returns the same task on every call, so the page sees completion exactly when the test
        /// completes it.
        /// </summary>
        public Task<PrerequisiteCheckResult> ValidateAsync() => _result;
    }

    private sealed class FakeInstaller : IInstaller
    {
        public RestartOptions InstallerRestartOption { get; set; }

        /// <summary>
        /// Always reports the installation as completed.
        /// </summary>
        public bool IsInstallationCompleted => true;

        public int ExitCode { get; set; }

        public bool IsCanceled { get; set; }

        /// <summary>
        /// Completes at once with ExitCode.
        /// </summary>
        public Task<int> InstallAsync(IProgress<ProgressUpdateMessage> progress, CancellationToken cancellationToken) => Task.FromResult(ExitCode);
    }
}
