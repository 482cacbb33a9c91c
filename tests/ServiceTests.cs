/*
 * Tests the services beneath the wizard pages: registry reading, the migration file,
 * install-folder validation, feature selection, bootstrapper logging and DtmInfo category parsing.
 * Each test gets an empty registry with the 32-bit library key already created, plus a fresh
 * temporary directory that serves as the container path and is deleted in Dispose. Services that
 * reach the engine or the drives are given small in-file implementations, so assertions can look
 * at exactly what was logged, which drives exist and which installer properties were set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DotNetWindowsRegistry;
using DTMSetup.Migration;
using DTMSetup.Registry;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using EmbeddedUI.Services.SystemValidation.FDT;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using WixToolset.BootstrapperApplicationApi;
using Xunit;
using DriveInfo = EmbeddedUI.Models.DriveInfo;
using MsLogLevel = Microsoft.Extensions.Logging.LogLevel;
using WixLogLevel = WixToolset.BootstrapperApplicationApi.LogLevel;

namespace EmbeddedUI.Tests;

[Collection("Registry")]
public class ServiceTests : IDisposable
{
    /// <summary>
    /// Created per test, since xUnit builds one instance per test; the migration file is written
    /// into this directory.
    /// </summary>
    private readonly string _container = Directory.CreateTempSubdirectory().FullName;
    private readonly IRegistryKey _libraryKey;

    public ServiceTests()
    {
        WindowsRegistry.Clear();
        _libraryKey = new WindowsRegistry().OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"SOFTWARE\DTMLibrary");
    }

    /// <summary>
    /// The recursive delete removes the migration file together with the folder.
    /// </summary>
    public void Dispose() => Directory.Delete(_container, true);

    [Fact]
    public void RegistryHelper_ReadsTheInstalledLibraryOrDefaults()
    {
        // With the key empty, the helpers fall back to an empty path, language 0 and a null state,
        // and no version counts as newer.
        Assert.Equal((string.Empty, 0, null), (RegistryHelper.GetRegistryContainerPath(), RegistryHelper.GetRegistrySetupLanguage(), RegistryHelper.GetRegistryMigrationState()));
        Assert.False(RegistryHelper.NewVersionAlreadyInstalled(new Version(1, 0)));

        _libraryKey.SetValue("ContainerPath", @"C:\DTMLibrary\Container");
        // The language is stored as a string and the helper parses it into a number.
        _libraryKey.SetValue("SetupLanguage", "1031");
        _libraryKey.SetValue("MigrationState", "done");
        _libraryKey.SetValue("Version", "2.1.0.0");

        Assert.Equal((@"C:\DTMLibrary\Container", 1031, "done"), (RegistryHelper.GetRegistryContainerPath(), RegistryHelper.GetRegistrySetupLanguage(), RegistryHelper.GetRegistryMigrationState()));
        Assert.True(RegistryHelper.NewVersionAlreadyInstalled(new Version(2, 0, 9)));
        Assert.False(RegistryHelper.NewVersionAlreadyInstalled(new Version(2, 1, 0, 0)));
    }

    /// <summary>
    /// Points ContainerPath at the temp folder, then writes the given first line followed by a
    /// name, a blank line and a name padded with spaces.
    /// </summary>
    private void WriteMigrationFile(string firstLine)
    {
        _libraryKey.SetValue("ContainerPath", _container);
        File.WriteAllLines(Path.Combine(_container, MigrationFile.FileName), new[] { firstLine, "EH.Levelflex", "", " EH.DTMLibrary " });
    }

    [Fact]
    public void MigrationFile_GivesTheDateForTheCultureAndTheListAfterTheFirstLine()
    {
        WriteMigrationFile("2024-02-01");
        var file = new MigrationFile();

        Assert.True(file.Exists());
        // The first line is parsed and formatted again for each culture: de-DE gives
        // day.month.year with leading zeros, en-US gives month/day/year without them.
        Assert.Equal("01.02.2024", file.GetDate(CultureInfo.GetCultureInfo("de-DE")));
        Assert.Equal("2/1/2024", file.GetDate(CultureInfo.GetCultureInfo("en-US")));
        // The first line is skipped, blank lines are dropped and names are trimmed.
        Assert.Equal(new[] { "EH.Levelflex", "EH.DTMLibrary" }, file.ReadList());
        Assert.True(new MigrationFileReader().TryRead(out var list, out var date));
        Assert.Equal(new[] { "EH.Levelflex", "EH.DTMLibrary" }, list);
        // TryRead formats the date with the current culture's short pattern, so the expected value
        // is computed the same way instead of being fixed.
        Assert.Equal(new DateTime(2024, 2, 1).ToString("d", CultureInfo.CurrentCulture), date);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("yesterday")]
    public void MigrationFileReader_MissingFileOrBadDate_IsFalse(string firstLine)
    {
        // ContainerPath is set even for the null row, so the folder exists but holds no migration
        // file.
        _libraryKey.SetValue("ContainerPath", _container);
        if (firstLine != null)
        {
            WriteMigrationFile(firstLine);
        }

        Assert.False(new MigrationFileReader().TryRead(out var list, out var date));
        // On failure the outputs are still an empty array and an empty string, never null.
        Assert.Equal((0, string.Empty), (list.Length, date));
    }

    /// <summary>
    /// An empty reason means the folder is valid; a reason ending in a colon expects the drive root
    /// appended as its argument; ':' or '|' inside a name, or a tab, counts as an invalid
    /// character.
    /// </summary>
    [Theory]
    [InlineData(true, "DTM", true, "")]
    [InlineData(false, "DTM", true, "InstallFolder_NotRooted")]
    [InlineData(true, "a|b", true, "InstallFolder_InvalidCharacters")]
    [InlineData(true, "a:b", true, "InstallFolder_InvalidCharacters")]
    [InlineData(true, "a\tb", true, "InstallFolder_InvalidCharacters")]
    [InlineData(true, "DTM", false, "InstallFolder_DriveNotReady:")]
    public void InstallFolderHandler_AcceptsOnlyARootedValidPathOnAReadyDrive(bool rooted, string name, bool ready, string reason)
    {
        // The root of the temp folder's drive, so every rooted row points at a listed drive.
        var root = Path.GetPathRoot(Path.GetTempPath());
        // The extra ready drive means a not-ready root still fails, so the handler must use the
        // drive matching the path rather than any ready drive; the root is upper-cased to match
        // the drive names.
        var drives = new FakeDrives(new DriveInfo { Name = "Q:\\", IsReady = true }, new DriveInfo { Name = root.ToUpperInvariant(), IsReady = ready });
        // Unrooted rows pass the bare name.
        var folder = rooted ? Path.Combine(Path.GetTempPath(), name) : name;

        var valid = new InstallFolderHandler(drives, new FakeLocalizer()).Validate(folder, out var actual);

        Assert.Equal(reason == string.Empty, valid);
        // For a not-ready root of C:\ the expected text is the reason followed by C:\.
        Assert.Equal(reason.EndsWith(':') ? reason + root : reason, actual);
    }

    /// <summary>
    /// Returns the provider, the dictionary its setter writes to, and the bootstrapper and info
    /// objects, so a test can set the mode and detected states before calling ApplySelection.
    /// </summary>
    private (FeatureProvider Provider, Dictionary<string, string> Properties, TestBootstrapper Ba, SetupApplicationInfo Info) CreateFeatureProvider()
    {
        var properties = new Dictionary<string, string>();
        var ba = new TestBootstrapper();
        var info = new SetupApplicationInfo();
        // Features are read from the setup resources next to the test assembly, and every property
        // the provider sets lands in properties.
        var provider = new FeatureProvider(new SetupResourceReader(AppContext.BaseDirectory), ba, info, (name, value) => properties[name] = value);
        return (provider, properties, ba, info);
    }

    [Fact]
    public void FeatureProvider_NewInstall_GroupsTheChildFeaturesAllSelectedAndAddsTheSelectedLocally()
    {
        var (provider, properties, _, _) = CreateFeatureProvider();

        // Each feature is written as Id:Group:Title:Size, in grouped order.
        Assert.Equal(
            new[] { "HART_Pressure:HART:Pressure transmitter:52428800", "HART_Flow:HART:Flow meter:73400320", "PROFIBUS_Level:PROFIBUS:Level radar:62914560", "PROFIBUS_Temperature:PROFIBUS:Temperature transmitter:31457280" },
            provider.Features.Select(x => $"{x.Id}:{x.Group}:{x.Title}:{x.Size}"));
        Assert.All(provider.Features, x => Assert.True(x.IsSelected));

        // Deselecting the second feature drops it from ADDLOCAL, which lists the remaining
        // features comma-separated in feature order.
        provider.Features[1].IsSelected = false;
        provider.ApplySelection();

        Assert.Equal("HART_Pressure,PROFIBUS_Level,PROFIBUS_Temperature", properties["ADDLOCAL"]);
    }

    [Fact]
    public void FeatureProvider_Maintenance_SelectsAsDetected()
    {
        var (provider, properties, ba, info) = CreateFeatureProvider();
        // In Modify mode the selection follows detection: only features detected as Local are
        // added, while Absent ones and those with no detected state are left out.
        info.InstallationMode = InstallationMode.Modify;
        ba.DtmSetupMsiPackageFeaturesState["HART_Flow"] = FeatureState.Local;
        ba.DtmSetupMsiPackageFeaturesState["PROFIBUS_Level"] = FeatureState.Absent;

        provider.ApplySelection();

        Assert.Equal("HART_Flow", properties["ADDLOCAL"]);
    }

    /// <summary>
    /// Information and Warning both map to Standard; Error and Critical both map to Error.
    /// </summary>
    [Theory]
    [InlineData(MsLogLevel.Trace, WixLogLevel.Verbose)]
    [InlineData(MsLogLevel.Debug, WixLogLevel.Debug)]
    [InlineData(MsLogLevel.Information, WixLogLevel.Standard)]
    [InlineData(MsLogLevel.Warning, WixLogLevel.Standard)]
    [InlineData(MsLogLevel.Error, WixLogLevel.Error)]
    [InlineData(MsLogLevel.Critical, WixLogLevel.Error)]
    public void BootstrapperLogger_MapsTheLevelAndPrefixesCategoryAndLevel(MsLogLevel level, WixLogLevel engineLevel)
    {
        var engine = new LogEngine();

        new BootstrapperLoggerProvider(engine).CreateLogger("Cat").Log(level, "hello");

        var (actualLevel, message) = Assert.Single(engine.Logged);
        Assert.Equal(engineLevel, actualLevel);
        // The message is the category, the time as hours:minutes:seconds:milliseconds in
        // parentheses, the level name and the text; in the interpolated string {{3}} yields the
        // regex quantifier {3}.
        Assert.Matches($@"^Cat \(\d\d:\d\d:\d\d:\d{{3}}\) {level}: hello$", message);
    }

    [Theory]
    [InlineData("1", true)]
    [InlineData("0", false)]
    [InlineData(null, false)]
    public void BootstrapperLogger_EchoesToTheConsoleOnlyWhenLogToConsoleIs1(string logToConsole, bool echoed)
    {
        var engine = new LogEngine();
        if (logToConsole != null)
        {
            // The null row leaves the variable unset, and GetVariableString here throws for a
            // missing name, so that row checks that an unset variable neither echoes nor makes
            // logging fail.
            engine.Variables["LOGTOCONSOLE"] = logToConsole;
        }

        var console = new StringWriter();
        var original = Console.Out;
        // Console.Out is process-wide, so it is restored in finally even if logging throws.
        Console.SetOut(console);
        try
        {
            new BootstrapperLoggerProvider(engine).CreateLogger("Cat").LogWarning("echo-me");
        }
        finally
        {
            Console.SetOut(original);
        }

        Assert.Equal(echoed, console.ToString().Contains("Warning: echo-me"));
    }

    [Theory]
    [InlineData("{036D1498-387B-11D4-86E1-00E0987270B9}", true)]
    [InlineData("{036d1498-387b-11d4-86e1-00e0987270b9}", true)]
    [InlineData("036D1498-387B-11D4-86E1-00E0987270B9", false)]
    [InlineData("{00000000-0000-0000-0000-000000000000}", false)]
    public void DtmInfo_AddCatId_KnowsTheFdtCategoriesWithoutCase(string uuid, bool known)
    {
        var info = new DtmInfo();

        Assert.Equal(known, info.AddCatId(uuid));
        // A recognised id adds exactly one category; an unrecognised one adds none.
        Assert.Equal(known ? new[] { DtmInfo.CatId.FDT_HART } : Array.Empty<DtmInfo.CatId>(), info.CategoryIds);
    }

    [Fact]
    public void DtmInfo_ToString_NamesTheCategoriesOnce()
    {
        var info = new DtmInfo();
        info.AddCatId("{036D1490-387B-11D4-86E1-00E0987270B9}");
        info.AddCatId("{036D1498-387B-11D4-86E1-00E0987270B9}");
        // A lowercase repeat of the first id, which must not be listed twice.
        info.AddCatId("{036d1490-387b-11d4-86e1-00e0987270b9}");

        // Each category appears once, in the order it was first added, separated by a space.
        Assert.Equal("DTM(Categories:FDT_DTM FDT_HART)", info.ToString());
    }

    private sealed class FakeDrives : IDriveInfoProvider
    {
        private readonly DriveInfo[] _drives;

        /// <summary>
        /// params lets a test list drives inline; the array is returned as given.
        /// </summary>
        public FakeDrives(params DriveInfo[] drives) => _drives = drives;

        public DriveInfo[] GetDrives() => _drives;
    }

    /// <summary>Records what is logged; only the logging members are used.</summary>
    private sealed class LogEngine : IEngine
    {
        /// <summary>
        /// Holds each Log call in order, so Assert.Single shows that one call produced exactly one
        /// entry.
        /// </summary>
        public List<(WixLogLevel Level, string Message)> Logged { get; } = new();

        /// <summary>
        /// The variables the logger sees through ContainsVariable and GetVariableString.
        /// </summary>
        public Dictionary<string, string> Variables { get; } = new();

        public int PackageCount => 0;

        public void Log(WixLogLevel level, string message) => Logged.Add((level, message));

        public bool ContainsVariable(string name) => Variables.ContainsKey(name);

        public string GetVariableString(string name) => Variables[name];

        /// <summary>
        /// The members the logger should never call throw, so any unexpected call fails the test.
        /// </summary>
        public void Detect() => throw new NotSupportedException();

        public void Plan(LaunchAction action) => throw new NotSupportedException();

        public void Apply(IntPtr hwndParent) => throw new NotSupportedException();

        public long GetVariableNumeric(string name) => throw new NotSupportedException();

        public void SetVariableString(string name, string value, bool formatted) => throw new NotSupportedException();

        public string FormatString(string format) => throw new NotSupportedException();

        public void Quit(int exitCode) => throw new NotSupportedException();
    }
}
