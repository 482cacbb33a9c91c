/*
 * Drives the wizard's view models (product selection, pre-install summary and the progress page)
 * against a FeatureProvider built from the shipped resources and a TestBootstrapper. One Folder
 * instance is both the folder the select page writes and the folder the summary and the installer
 * read, so a folder chosen on one page shows up on the next. The progress tests run a real
 * BootstrapperAppInstaller and hold the engine in its ApplyBegin callback with a
 * ManualResetEventSlim, so the test can listen or cancel before apply goes on. Navigation,
 * dialogs, drives and a failing installer are small fakes defined at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using EmbeddedUI.ViewModels;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using DriveInfo = EmbeddedUI.Models.DriveInfo;

namespace EmbeddedUI.Tests;

public class InstallPagesTests
{
    private readonly FakeNavigation _navigation = new FakeNavigation();
    private readonly FakeCancelDialog _cancelDialog = new FakeCancelDialog();
    /// <summary>
    /// The summary test looks up the root of this path among the drives, so the path must sit on a
    /// real drive letter.
    /// </summary>
    private readonly Folder _folder = new Folder { Path = Path.Combine(Path.GetTempPath(), "DTMLibrary") };

    private readonly TestBootstrapper _ba = new TestBootstrapper();
    private readonly FeatureProvider _features;

    public InstallPagesTests()
    {
        // The features of the bundle data sample: HART (Pressure transmitter, Flow meter) and
        // PROFIBUS (Level radar, Temperature transmitter), all selected on a new install.
        _features = new FeatureProvider(new SetupResourceReader(AppContext.BaseDirectory), _ba,
            new SetupApplicationInfo { InstallationMode = InstallationMode.Install }, (n, v) => _ba.BoundEngine.SetVariableString(n, v, false));
    }

    /// <summary>
    /// With no dialog given, a FolderDialog with a default Result is used, which never changes the
    /// folder.
    /// </summary>
    private SelectProductPageViewModel SelectPage(FolderDialog dialog = null) =>
        new SelectProductPageViewModel(_features, _folder, new Validator(), dialog ?? new FolderDialog(), _navigation, new FakeLocalizer());

    [Theory]
    [InlineData("", 0, "HART:Pressure transmitter,Flow meter;PROFIBUS:Level radar,Temperature transmitter")]
    [InlineData("TRANS", 0, "HART:Pressure transmitter;PROFIBUS:Temperature transmitter")]
    [InlineData("", 2, "PROFIBUS:Level radar,Temperature transmitter")]
    [InlineData("trans", 1, "HART:Pressure transmitter")]
    [InlineData("flow", 2, "")]
    public void SelectPage_FiltersTheTreeBySearchTextAndGroup(string search, int group, string expected)
    {
        var page = SelectPage();

        page.SearchText = search;
        // The search text and the group filter combine: the tree shows only features that pass
        // both.
        page.SelectedGroup = page.Groups[group];

        Assert.Equal(new[] { "SelectProduct_AllGroups", "HART", "PROFIBUS" }, page.Groups);
        Assert.Equal(expected, string.Join(";", page.FeatureGroups.Select(g => g.Key + ":" + string.Join(",", g.Select(f => f.Title)))));
    }

    [Fact]
    public async Task SelectPage_NextNeedsAUsableFolderAndASelectionThenStoresTheFolder()
    {
        var page = SelectPage(new FolderDialog { Result = (true, @"D:\Library") });
        // On a new install every feature starts selected and the initial folder passes the
        // Validator, so Next is enabled from the start.
        Assert.True(page.NextCommand.CanExecute(null));

        // The '|' makes the Validator fail, which both sets InstallFolderError and disables Next.
        page.InstallFolder = @"C:\a|b";
        Assert.False(page.NextCommand.CanExecute(null));
        Assert.Equal("bad folder", page.InstallFolderError);

        // Browse takes the path the dialog returns, runs it through the Validator again and clears
        // the error.
        page.BrowseCommand.Execute(null);
        Assert.Equal(@"D:\Library", page.InstallFolder);
        Assert.Equal(string.Empty, page.InstallFolderError);
        Assert.True(page.NextCommand.CanExecute(null));

        // With nothing selected, Next is disabled. Selecting only Features[2] (Level radar) is
        // enough to enable it again, and Next then copies the page's folder into _folder before
        // routing to the summary.
        foreach (var feature in _features.Features)
        {
            feature.IsSelected = false;
        }

        Assert.False(page.NextCommand.CanExecute(null));
        _features.Features[2].IsSelected = true;
        await page.NextCommand.ExecuteAsync(null);

        Assert.Equal(@"D:\Library", _folder.Path);
        Assert.Equal(new[] { "page:summary" }, _navigation.Routes);
    }

    [Fact]
    public async Task Summary_ShowsTheSelectionAndTheSpaceOnTheInstallFoldersDriveThenInstallsItAsAddLocal()
    {
        var root = Path.GetPathRoot(_folder.Path);
        // Only the drive holding _folder is listed. Z: is ignored, and 4000 is passed through as
        // the free space.
        var drives = new Drives(
            new DriveInfo { Name = "Z:\\", AvailableFreeSpace = 1 },
            new DriveInfo { Name = root, AvailableFreeSpace = 4000 });
        // Deselecting Features[0] (Pressure transmitter) and Features[2] (Level radar) leaves Flow
        // meter and Temperature transmitter. The test expects 2 features needing 104857600 bytes
        // (100 MiB), and the same figure on the drive line.
        _features.Features[0].IsSelected = false;
        _features.Features[2].IsSelected = false;

        var summary = new PreInstallationSummaryViewModel(_features, _folder, drives, _navigation, new FakeLocalizer());

        Assert.Equal(new InstallDrive(root, 104857600, 4000), Assert.Single(summary.InstallDriveList));
        Assert.Equal(new SummaryTotal("Summary_Total:2", 2, 104857600), summary.OverviewTotal);
        Assert.Equal(new[] { "Flow meter", "Temperature transmitter" }, summary.OverviewList.Select(f => f.Title));

        // Install joins the ids of the selected features with commas into ADDLOCAL, here
        // "HART_Flow,PROFIBUS_Temperature", then routes to the progress page.
        await summary.InstallCommand.ExecuteAsync(null);
        Assert.Equal("HART_Flow,PROFIBUS_Temperature", _ba.BoundEngine.GetVariableString("ADDLOCAL"));
        Assert.Equal(new[] { "page:Progress" }, _navigation.Routes);
    }

    [Fact]
    public async Task Progress_ReportsTheInstallOfTheEngineAndEndsOnTheExitPage()
    {
        // The page's reports run one at a time, as on the wizard's UI thread, so each change
        // handler reads the value that its report set; the apply waits until the test listens.
        using var listening = new ManualResetEventSlim();
        // Progress<T> captures the current context when it is created, so the page is built while
        // OneAtATimeContext is current and the old context is restored right after, before the
        // test's own awaits.
        var testContext = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new OneAtATimeContext());
        // The ApplyBegin handler blocks the engine for up to 5 s until listening is set, so the
        // PropertyChanged handler below is attached before the apply reports start.
        var (page, installer) = StartInstall(ba => ba.ApplyBegin += (sender, e) => listening.Wait(5000));
        SynchronizationContext.SetSynchronizationContext(testContext);
        var seen = new ConcurrentQueue<int>();
        // Each change records TotalProgress. The wait below needs both the -1 of the first package
        // and some positive value.
        page.PropertyChanged += (sender, e) => seen.Enqueue(page.TotalProgress);
        listening.Set();

        await page.InstallTask;

        Assert.Equal(0, installer.ExitCode);
        Assert.Equal(new[] { "page:exit" }, _navigation.Routes);
        // Progress<T> posts the reports to the thread pool, so they may arrive after the end.
        Assert.True(SpinWait.SpinUntil(() => page.PackageMessage != null && seen.Contains(-1) && seen.Any(x => x > 0), 5000));
    }

    [Fact]
    public async Task Progress_ClosesTheWindowAfterTheInstallInAPassiveRun()
    {
        // In a passive run the page is expected to close the window and navigate nowhere.
        _navigation.IsPassive = true;
        var (page, installer) = StartInstall();

        await page.InstallTask;

        Assert.Equal(0, installer.ExitCode);
        Assert.True(_navigation.Closed);
        Assert.Empty(_navigation.Routes);
    }

    [Fact]
    public async Task Progress_CancelEndsTheInstallCancelled()
    {
        using var cancelled = new ManualResetEventSlim();
        // The engine waits in ApplyBegin until the cancel command has run, so the cancel lands
        // during apply. The install must then report 1602 and still end on the exit page, not the
        // error page.
        var (page, installer) = StartInstall(ba => ba.ApplyBegin += (sender, e) => cancelled.Wait(5000));

        page.CancelCommand.Execute(null);
        cancelled.Set();
        await page.InstallTask;

        Assert.True(installer.IsCanceled);
        Assert.Equal(1602, installer.ExitCode);
        Assert.Equal(new[] { "page:exit" }, _navigation.Routes);
    }

    [Fact]
    public async Task Progress_GoesToTheErrorPageWhenTheInstallFails()
    {
        // InstallAsync throws before returning any task, yet the test expects InstallTask to
        // complete without an exception and the page to route to fatalerror.
        var page = new ProgressViewModel(new FailingInstaller(), _navigation, _cancelDialog, new FakeLocalizer());

        await page.InstallTask;

        Assert.Equal(new[] { "page:fatalerror" }, _navigation.Routes);
    }

    /// <summary>
    /// Each call builds its own TestBootstrapper, separate from _ba. The tests only await
    /// InstallTask, so building the ProgressViewModel starts the install, and prepare has to attach
    /// its handlers before that.
    /// </summary>
    private (ProgressViewModel Page, BootstrapperAppInstaller Installer) StartInstall(Action<TestBootstrapper> prepare = null)
    {
        var ba = new TestBootstrapper();
        var engine = ba.BoundEngine;
        var info = new SetupApplicationInfo { InstallationMode = InstallationMode.Install, CurrentDirectory = Path.GetTempPath() };
        var installer = new BootstrapperAppInstaller(engine, (n, v) => engine.SetVariableString(n, v, false), info, new ContainerHelper(info, _folder),
            NullLogger<BootstrapperAppInstaller>.Instance, _folder, ba);
        prepare?.Invoke(ba);

        return (new ProgressViewModel(installer, _navigation, _cancelDialog, new FakeLocalizer()), installer);
    }

    /// <summary>
    /// One Path serves both the read-only and the writable folder interface, so what the select
    /// page stores is what the summary and the installer read.
    /// </summary>
    private sealed class Folder : IReadOnlyInstallFolder, IInstallFolderHandler
    {
        public string Path { get; set; }
    }

    /// <summary>A folder with '|' is not usable.</summary>
    private sealed class Validator : IInstallFolderValidator
    {
        public bool Validate(string folder, out string reason)
        {
            // An empty reason means valid, so Validate returns true exactly when the folder has no
            // '|'.
            reason = folder.Contains('|') ? "bad folder" : string.Empty;
            return reason.Length == 0;
        }
    }

    private sealed class FolderDialog : IFolderBrowserDialogService
    {
        public (bool IsInvoked, string SelectedPath) Result { get; set; }

        /// <summary>
        /// selectedPath is ignored: the dialog always returns the fixed Result.
        /// </summary>
        public (bool IsInvoked, string SelectedPath) ShowDialog(string selectedPath = null) => Result;
    }

    private sealed class Drives : IDriveInfoProvider
    {
        private readonly DriveInfo[] _drives;

        public Drives(params DriveInfo[] drives) => _drives = drives;

        public DriveInfo[] GetDrives() => _drives;
    }

    /// <summary>
    /// Only InstallAsync matters here. The properties are fixed values that report the install as
    /// neither completed nor cancelled.
    /// </summary>
    private sealed class FailingInstaller : IInstaller
    {
        public RestartOptions InstallerRestartOption { get; set; }

        public bool IsInstallationCompleted => false;

        public int ExitCode => 0;

        public bool IsCanceled => false;

        public Task<int> InstallAsync(IProgress<ProgressUpdateMessage> progress, CancellationToken cancellationToken) =>
            throw new InvalidOperationException("engine failed");
    }

    private sealed class OneAtATimeContext : SynchronizationContext
    {
        private readonly object _gate = new object();

        /// <summary>
        /// Each posted callback runs on the thread pool under one shared lock, so callbacks never
        /// overlap, though they may run in any order. Send is not overridden and runs on the
        /// caller's thread.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state) =>
            ThreadPool.QueueUserWorkItem(_ => { lock (_gate) { callback(state); } });
    }
}
