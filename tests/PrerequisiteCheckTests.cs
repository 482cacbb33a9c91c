/*
 * Exercises the setup's prerequisite checks: each is built directly with small in-file
 * collaborators, run through ValidateAsync, and its returned status and detail text are asserted.
 * Registry-backed checks read an in-process WindowsRegistry that the constructor empties, so every
 * test seeds only the keys it needs through LibraryKey and SeedClass before validating. The
 * expected details show the localizer's output as the resource key, then a colon and the
 * arguments, which lets a test check both the message a check chose and the values it passed.
 * Mutex checks get their mutex through FakeMutex, so each test decides whether opening finds none,
 * a free one or one held by another thread.
 */
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using DotNetWindowsRegistry;
using EmbeddedUI.Services;
using EmbeddedUI.Services.SystemValidation;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32;
using WUApiLib;
using Xunit;

namespace EmbeddedUI.Tests;

/// <summary>
/// The registry state is static and shared with ServiceTests; xUnit runs the classes of one
/// collection one after another, so no test sees keys written by another test running at the same
/// time.
/// </summary>
[Collection("Registry")]
public class PrerequisiteCheckTests
{
    /// <summary>
    /// A category key the scan treats as an FDT class; the theory's second row instead uses the id
    /// that DtmInfo maps to FDT_HART.
    /// </summary>
    private const string FdtDtmCategory = "{036D1490-387B-11D4-86E1-00E0987270B9}";

    /// <summary>
    /// xUnit creates a new instance for every test, so these collaborators start fresh each time.
    /// </summary>
    private readonly FakeLocalizer _localizer = new FakeLocalizer();
    private readonly FakeMigrationFileReader _reader = new FakeMigrationFileReader();

    public PrerequisiteCheckTests()
    {
        // Empties the registry before each test so that values left by an earlier test can't
        // change a result.
        WindowsRegistry.Clear();
    }

    /// <summary>
    /// Opens the 32-bit-view library key, creating it if absent; MigrationState and Version are
    /// written here.
    /// </summary>
    private static IRegistryKey LibraryKey() =>
        new WindowsRegistry().OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"SOFTWARE\DTMLibrary");

    /// <summary>
    /// Registers one class with a fixed CLSID under the given category and ProgID; seeding twice
    /// rewrites that same class rather than adding a second one.
    /// </summary>
    private static void SeedClass(string category, string progId)
    {
        var key = new WindowsRegistry().OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32).CreateSubKey(@"CLSID\{6C1B3A52-0D4E-4B8A-9B1E-1F2A3B4C5D6E}");
        key.CreateSubKey(@"Implemented Categories\" + category);
        key.CreateSubKey("ProgID").SetValue(null, progId);
    }

    /// <summary>
    /// Builds the check over the shared reader and localizer, so a test sets _reader before calling
    /// this.
    /// </summary>
    private Task<PrerequisiteCheckResult> ValidateEarlierAsync() =>
        new EarlierDtmLibraryCheck(new WindowsRegistry(), _reader, _localizer, NullLogger<EarlierDtmLibraryCheck>.Instance).ValidateAsync();

    [Fact]
    public async Task EarlierDtmLibrary_MigrationDone_IsOkWithoutLookingFurther()
    {
        // With MigrationState "done", the check returns Ok even though a pending list and a
        // matching class are also seeded, so it consults neither.
        LibraryKey().SetValue("MigrationState", "done");
        _reader.List = new[] { "EH.DTMLibrary" };
        SeedClass(FdtDtmCategory, "EH.DTMLibrary");

        var result = await ValidateEarlierAsync();

        Assert.Equal(CheckResultStatus.Ok, result.Status);
        Assert.Equal("PreviousSetupValidation_Text:", result.Detail);
    }

    [Fact]
    public async Task EarlierDtmLibrary_PendingMigrationFile_WarnsWithTheDateAndTheSortedList()
    {
        // No MigrationState is set and TryRead returns true, so the pending migration file alone
        // makes the check warn.
        _reader.List = new[] { "EH.Levelflex", "EH.DTMLibrary" };
        _reader.Date = "01.02.2024";

        var result = await ValidateEarlierAsync();

        Assert.Equal(CheckResultStatus.Warning, result.Status);
        // The arguments are separated by a bar: the date, then the list sorted alphabetically,
        // with a newline after each name.
        Assert.Equal($"PreviousSetupValidation_Pending:01.02.2024|EH.DTMLibrary{Environment.NewLine}EH.Levelflex{Environment.NewLine}", result.Detail);
    }

    /// <summary>
    /// The scan warns only for a class that has a known category and a known ProgID; the second
    /// row, written all in lowercase, shows that both matches ignore case.
    /// </summary>
    [Theory]
    [InlineData(FdtDtmCategory, "EH.DTMLibrary", CheckResultStatus.Warning, "PreviousSetupValidation_MigrationNeeded")]
    [InlineData("{036d1498-387b-11d4-86e1-00e0987270b9}", "eh.levelflex", CheckResultStatus.Warning, "PreviousSetupValidation_MigrationNeeded")]
    [InlineData(FdtDtmCategory, "Other.Dtm", CheckResultStatus.Ok, "PreviousSetupValidation_Text:")]
    [InlineData("{00000000-0000-0000-0000-000000000000}", "EH.DTMLibrary", CheckResultStatus.Ok, "PreviousSetupValidation_Text:")]
    [InlineData(null, null, CheckResultStatus.Ok, "PreviousSetupValidation_Text:")]
    public async Task EarlierDtmLibrary_RegistryScan_WarnsOnlyForAKnownProgIdOfAnFdtClass(string category, string progId, CheckResultStatus status, string detail)
    {
        // Without a category nothing is seeded, which covers an empty class registry.
        if (category != null)
        {
            SeedClass(category, progId);
        }

        var result = await ValidateEarlierAsync();

        Assert.Equal(status, result.Status);
        Assert.Equal(detail, result.Detail);
    }

    /// <summary>
    /// The check compares the installed Version with the setup's own version: a far higher one
    /// fails, while a very low one or a missing value passes.
    /// </summary>
    [Theory]
    [InlineData("99.0.0.0", CheckResultStatus.Failed)]
    [InlineData("0.0.0.1", CheckResultStatus.Ok)]
    [InlineData(null, CheckResultStatus.Ok)]
    public async Task NewerDtmLibrary_FailsOnlyWhenTheInstalledVersionIsNewer(string version, CheckResultStatus status)
    {
        if (version != null)
        {
            LibraryKey().SetValue("Version", version);
        }

        var result = await new NewerDtmLibraryCheck(_localizer).ValidateAsync();

        Assert.Equal(status, result.Status);
        // A detail is set only on failure; passing results carry null.
        Assert.Equal(status == CheckResultStatus.Failed ? "NewerSetupValidation_Result" : null, result.Detail);
    }

    [Theory]
    [InlineData(true, false, CheckResultStatus.Failed, "SystemRebootPending_Error")]
    [InlineData(true, true, CheckResultStatus.Warning, "SystemRebootPending_Warning")]
    [InlineData(false, false, CheckResultStatus.Ok, "SystemRebootPending_Ok")]
    public async Task NoPendingReboot_ReportsAPendingRebootAsErrorOrWarning(bool rebootRequired, bool isWarning, CheckResultStatus status, string detail)
    {
        // IsWarning turns a pending reboot from Failed into Warning; with no reboot pending the
        // result is Ok in either case.
        var check = new NoPendingRebootCheck(new SystemInformation { RebootRequired = rebootRequired }, _localizer) { IsWarning = isWarning };

        var result = await check.ValidateAsync();

        Assert.Equal(status, result.Status);
        Assert.Equal(detail, result.Detail);
    }

    [Theory]
    [InlineData("PACTware", CheckResultStatus.Failed, "RunningProcess_Error:PACTware")]
    [InlineData(null, CheckResultStatus.Ok, "RunningProcess_Ok:FieldCare\nPACTware")]
    public async Task RunningProcess_FailsNamingTheRunningProduct(string running, CheckResultStatus status, string detail)
    {
        // FakeProcesses reports the current process only under the running name, so that single
        // name counts as running.
        var check = new RunningProcessCheck(new FakeProcesses(running), _localizer);
        // Each pair is a process name to look up and the product name to show; for the first pair
        // the two differ, so the detail must use the display name.
        check.ProcessToCheck.Add(("FMPFrame", "FieldCare"));
        check.ProcessToCheck.Add(("PACTware", "PACTware"));

        var result = await check.ValidateAsync();

        Assert.Equal(status, result.Status);
        // InlineData holds \n while the check joins names with Environment.NewLine, so the
        // expected text is converted; when nothing runs, the Ok detail lists every product in
        // order.
        Assert.Equal(detail.Replace("\n", Environment.NewLine), result.Detail);
    }

    [Fact]
    public async Task InstallationRunning_NoInstallerMutex_IsOk()
    {
        // OpenExisting throwing WaitHandleCannotBeOpenedException means no installer mutex exists,
        // which the check reports as Ok.
        var check = new InstallationRunningCheck(FakeMutex(() => throw new WaitHandleCannotBeOpenedException()), _localizer);

        var result = await check.ValidateAsync();

        Assert.Equal(CheckResultStatus.Ok, result.Status);
        Assert.Equal("AnotherInstallationRunning_Ok", result.Detail);
    }

    [Fact]
    public async Task InstallationRunning_FreeInstallerMutex_IsOkAndLeavesItFree()
    {
        // A unique name keeps this mutex from colliding with one from another test or process.
        var name = "EmbeddedUI.Tests." + Guid.NewGuid().ToString("N");
        using var installer = new Mutex(false, name);

        var result = await new InstallationRunningCheck(FakeMutex(() => Mutex.OpenExisting(name)), _localizer).ValidateAsync();
        var free = false;
        // A mutex is reentrant for the thread that owns it, so the probe runs on another thread:
        // WaitOne(0) there succeeds only if the check left no ownership behind.
        var other = new Thread(() => free = installer.WaitOne(0));
        other.Start();
        other.Join();

        Assert.Equal(CheckResultStatus.Ok, result.Status);
        Assert.True(free);
    }

    [Fact]
    public async Task InstallationRunning_MutexHeldByAnotherInstallation_FailsAfterWaiting()
    {
        var mutex = new Mutex();
        using var held = new ManualResetEventSlim();
        using var done = new ManualResetEventSlim();
        // The holder never releases: the check disposes the mutex it was given.
        var holder = new Thread(() =>
        {
            mutex.WaitOne();
            held.Set();
            done.Wait();
        });
        holder.Start();
        // Waiting here guarantees the other thread owns the mutex before the check starts, so the
        // check has to wait and then fail.
        held.Wait();

        var result = await new InstallationRunningCheck(FakeMutex(() => mutex), _localizer).ValidateAsync();
        // Lets the holder thread finish once the check has returned.
        done.Set();

        Assert.Equal(CheckResultStatus.Failed, result.Status);
        Assert.Equal("AnotherInstallationRunning_Error", result.Detail);
    }

    private sealed class FakeMigrationFileReader : IMigrationFileReader
    {
        /// <summary>
        /// Null means there is no migration file: TryRead then gives an empty array and returns
        /// false.
        /// </summary>
        public string[] List { get; set; }

        /// <summary>
        /// Empty by default so that the date TryRead hands out is never null.
        /// </summary>
        public string Date { get; set; } = string.Empty;

        public bool TryRead(out string[] list, out string date)
        {
            list = List ?? Array.Empty<string>();
            date = Date;
            return List != null;
        }
    }

    private sealed class FakeProcesses : IProcessWrapper
    {
        private readonly string _running;

        public FakeProcesses(string running) => _running = running;

        /// <summary>
        /// Returns a live process only for the configured name; when that name is null, no
        /// looked-up name matches.
        /// </summary>
        public Process[] GetProcessesByName(string processName) =>
            processName == _running ? new[] { Process.GetCurrentProcess() } : Array.Empty<Process>();
    }

    private static IMutexWrapper FakeMutex(Func<Mutex> open) => new FakeMutexWrapper(open);

    private sealed class FakeMutexWrapper : IMutexWrapper
    {
        private readonly Func<Mutex> _open;

        public FakeMutexWrapper(Func<Mutex> open) => _open = open;

        /// <summary>
        /// Ignores the name and rights and runs the test's delegate on every call, which may throw,
        /// return a named mutex or return one already held.
        /// </summary>
        public Mutex OpenExisting(string name, MutexRights rights) => _open();
    }
}
