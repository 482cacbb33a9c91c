/*
 * Runs BootstrapperAppInstaller end to end against a TestBootstrapper engine and checks what it
 * leaves behind: the MSI properties it writes as engine variables, the action and feature states
 * it plans, its progress reports, its exit code and its restart choice. The constructor seeds the
 * registry and the install folder, then wires the installer and the engine to one variable store,
 * so every property the installer sets can be read back through Variable. InstallAsync sets the
 * mode on the shared SetupApplicationInfo before each run. The last theory calls
 * WindowsInstallerMessageParser directly, with no engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotNetWindowsRegistry;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

namespace EmbeddedUI.Tests;

/// <summary>
/// The "Registry" collection also holds LocalizationTests, so xUnit never runs the two classes in
/// parallel while both clear and rewrite the same registry keys.
/// </summary>
[Collection("Registry")]
public class BootstrapperAppInstallerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own temp folder, and
    /// Dispose deletes it recursively.
    /// </summary>
    private readonly string _temp = Directory.CreateTempSubdirectory().FullName;
    private readonly TestBootstrapper _ba = new TestBootstrapper();
    private readonly SetupApplicationInfo _info = new SetupApplicationInfo();
    private readonly RecordingProgress _progress = new RecordingProgress();
    /// <summary>
    /// The planning handlers fill these lists in the order the engine raises them, and the tests
    /// inspect them after InstallAsync returns.
    /// </summary>
    private readonly List<PlanMsiPackageEventArgs> _plannedPackages = new List<PlanMsiPackageEventArgs>();
    private readonly List<PlanMsiFeatureEventArgs> _plannedFeatures = new List<PlanMsiFeatureEventArgs>();
    private readonly BootstrapperAppInstaller _installer;

    public BootstrapperAppInstallerTests()
    {
        // The uninstall and repair rows of the mode theory expect
        // BOTARGETFOLDER=C:\DTMLibrary\Container and BOLANGUAGE=1031, the two values written here
        // to the 32-bit view.
        WindowsRegistry.Clear();
        var key = new WindowsRegistry().OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"SOFTWARE\DTMLibrary");
        key.SetValue("ContainerPath", @"C:\DTMLibrary\Container");
        key.SetValue("SetupLanguage", 1031);

        // The install test expects BOSOURCEFOLDER to be this folder plus "Container", that is
        // <temp>\bundle\Container.
        _info.CurrentDirectory = Path.Combine(_temp, "bundle");
        var engine = _ba.BoundEngine;
        // Only _temp exists on disk, not DTM\Library, and the install test expects
        // INSTALLROOTFOLDER to be _temp. It also expects BOTARGETFOLDER to be
        // <temp>\DTM\Library\Container.
        engine.SetVariableString("InstallFolder", Path.Combine(_temp, "DTM", "Library"), false);
        // InstallDirectory reads and writes the same engine variables the installer uses, so the
        // installer, ContainerHelper and the test all see one install folder.
        var folder = new InstallDirectory(engine.GetVariableString, (name, value) => engine.SetVariableString(name, value, false));
        _installer = new BootstrapperAppInstaller(engine, (name, value) => engine.SetVariableString(name, value, false), _info,
            new ContainerHelper(_info, folder), NullLogger<BootstrapperAppInstaller>.Instance, folder, _ba);

        // These subscribe to the same _ba that is passed to the installer, so they receive the
        // plan callbacks raised during its run.
        _ba.PlanMsiPackage += (sender, e) => _plannedPackages.Add(e);
        _ba.PlanMsiFeature += (sender, e) => _plannedFeatures.Add(e);
    }

    public void Dispose() => Directory.Delete(_temp, true);

    private string Variable(string name) => _ba.BoundEngine.GetVariableString(name);

    /// <summary>
    /// The mode goes onto the shared _info that the installer was built with, so it has to be set
    /// before InstallAsync starts.
    /// </summary>
    private Task<int> InstallAsync(InstallationMode mode, CancellationToken token = default)
    {
        _info.InstallationMode = mode;
        return _installer.InstallAsync(_progress, token);
    }

    [Fact]
    public async Task Install_PassesTheContainerFoldersAndTheExistingRootThenPlansAndAppliesToTheEnd()
    {
        var exitCode = await InstallAsync(InstallationMode.Install);

        Assert.Equal(0, exitCode);
        Assert.Equal(_temp, Variable("INSTALLROOTFOLDER"));
        Assert.Equal(Path.Combine(_temp, "bundle", "Container"), Variable("BOSOURCEFOLDER"));
        Assert.Equal(Path.Combine(_temp, "DTM", "Library", "Container"), Variable("BOTARGETFOLDER"));
        Assert.Equal("False", Variable("BOCLEANUP"));
        // Assert.All passes on an empty list, so this holds even if no package is planned.
        Assert.All(_plannedPackages, e => Assert.Equal(LaunchAction.Install, e.Action));
        Assert.Equal(FeatureState.Local, _plannedFeatures.Single(e => e.FeatureId == "ContainerUpdate").State);
    }

    [Fact]
    public async Task Install_ReportsTheFirstPackageUpTo20AndTheMsiActionsFrom20To100()
    {
        await InstallAsync(InstallationMode.Install);

        var reports = _progress.Reports;
        // The first package is reported with TotalProgress -1, and a report with TotalProgress 20
        // and no package message closes its share. The MSI actions then fill 20 to 100, and the
        // last named report, ContainerUpdate, must reach exactly 100.
        Assert.Contains(reports, m => m.TotalProgress == -1 && m.PackageMessage == "AccessDatabaseEngine");
        Assert.Contains(reports, m => m.TotalProgress == 20 && m.PackageMessage == null);
        var last = reports.Last(m => m.PackageMessage != null && m.TotalProgress > 20);
        Assert.Equal(100, last.TotalProgress);
        Assert.Equal("ContainerUpdate", last.PackageMessage);
    }

    [Theory]
    [InlineData(InstallationMode.Uninstall, LaunchAction.Uninstall, @"REMOVE=ALL;BOSOURCEFOLDER=;BOTARGETFOLDER=C:\DTMLibrary\Container;BOLANGUAGE=1031;BOCLEANUP=False")]
    [InlineData(InstallationMode.Repair, LaunchAction.Repair, @"REINSTALL=ALL;REINSTALLMODE=cmuse;BOTARGETFOLDER=C:\DTMLibrary\Container;BOLANGUAGE=1031;BOVERIFY=0")]
    [InlineData(InstallationMode.Update, LaunchAction.Modify, "REMOVE=;REINSTALLMODE=cmuso;BOCLEANUP=False")]
    [InlineData(InstallationMode.Layout, LaunchAction.Layout, "")]
    [InlineData(InstallationMode.None, LaunchAction.Unknown, "")]
    public async Task EachMode_SetsItsPropertiesAndPlansItsAction(InstallationMode mode, LaunchAction action, string properties)
    {
        Assert.Equal(0, await InstallAsync(mode));

        Assert.All(_plannedPackages, e => Assert.Equal(action, e.Action));
        // Each property is split at '=': "REMOVE=ALL" gives ["REMOVE","ALL"], and
        // "BOSOURCEFOLDER=" gives ["BOSOURCEFOLDER",""], which expects an empty variable.
        // RemoveEmptyEntries turns "" into no properties at all, so the Layout and None rows check
        // only the planned action.
        foreach (var property in properties.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')))
        {
            Assert.Equal(property[1], Variable(property[0]));
        }
    }

    [Theory]
    [InlineData(InstallationMode.Update, null, FeatureState.Absent)]
    [InlineData(InstallationMode.Update, FeatureState.Absent, FeatureState.Local)]
    [InlineData(InstallationMode.Repair, FeatureState.Unknown, FeatureState.Local)]
    [InlineData(InstallationMode.Repair, FeatureState.Local, FeatureState.Absent)]
    public async Task Maintenance_FlipsTheDetectedContainerUpdateFeature(InstallationMode mode, FeatureState? detected, FeatureState planned)
    {
        // A null row leaves the feature out of the detected states. The rows map Update with
        // nothing detected to Absent, Update with Absent to Local, Repair with Unknown to Local,
        // and Repair with Local to Absent.
        if (detected.HasValue)
        {
            _ba.DtmSetupMsiPackageFeaturesState["ContainerUpdate"] = detected.Value;
        }

        await InstallAsync(mode);

        Assert.Equal(planned, _plannedFeatures.Single(e => e.FeatureId == "ContainerUpdate").State);
        // Features other than ContainerUpdate are expected to stay Local in every maintenance row.
        Assert.Equal(FeatureState.Local, _plannedFeatures.First(e => e.FeatureId != "ContainerUpdate").State);
    }

    [Fact]
    public async Task Cancel_StopsTheEngineAtItsNextCallbackWithUserExit()
    {
        using var cancellation = new CancellationTokenSource();
        // The token is already cancelled before InstallAsync starts, so the run must end with
        // 1602, the Windows Installer user-exit code, before the DTMSetupMSI package ever reports
        // progress.
        cancellation.Cancel();

        var exitCode = await InstallAsync(InstallationMode.Install, cancellation.Token);

        Assert.Equal(1602, exitCode);
        Assert.True(_installer.IsCanceled);
        Assert.DoesNotContain(_progress.Reports, m => m.PackageMessage == "DTMSetupMSI");
    }

    [Theory]
    [InlineData(RestartOptions.PromptAtEnd, RestartOptions.NoRestart)]
    [InlineData(RestartOptions.AutomaticAtEnd, RestartOptions.AutomaticAtEnd)]
    [InlineData(RestartOptions.Suppress, RestartOptions.NoRestart)]
    public async Task ApplyComplete_KeepsOnlyAForcedRestart(RestartOptions requested, RestartOptions kept)
    {
        // Only AutomaticAtEnd survives the run. PromptAtEnd and Suppress both come back as
        // NoRestart.
        _installer.InstallerRestartOption = requested;

        await InstallAsync(InstallationMode.Install);

        Assert.Equal(kept, _installer.InstallerRestartOption);
    }

    [Theory]
    [InlineData("Registering DTMs 45%", "Registering DTMs", 45)]
    [InlineData("HART_Flow 100%", "HART_Flow", 100)]
    [InlineData("File: device.dll, Directory: C:\\DTM", null, 0)]
    [InlineData("", null, 0)]
    public void ParseActionData_ReadsTheActionAndItsPercentage(string text, string action, int progress)
    {
        // A text ending in "<n>%" gives the words before it and n, for example "HART_Flow 100%"
        // gives "HART_Flow" and 100. Text without a trailing percentage, and empty text, give
        // null, and "?? 0" turns that null into the expected 0.
        var result = WindowsInstallerMessageParser.ParseActionData(text);

        Assert.Equal(action, result?.ActionName);
        Assert.Equal(progress, result?.Progress ?? 0);
    }

    /// <summary>
    /// Unlike Progress&lt;T&gt;, this records each report at once on the thread that calls Report.
    /// The lock guards against engine callbacks reporting from other threads, and Reports hands out
    /// a copy, so the assertions never enumerate a list that is still growing.
    /// </summary>
    private sealed class RecordingProgress : IProgress<ProgressUpdateMessage>
    {
        private readonly List<ProgressUpdateMessage> _reports = new List<ProgressUpdateMessage>();

        public List<ProgressUpdateMessage> Reports
        {
            get
            {
                lock (_reports)
                {
                    return _reports.ToList();
                }
            }
        }

        public void Report(ProgressUpdateMessage value)
        {
            lock (_reports)
            {
                _reports.Add(value);
            }
        }
    }
}
