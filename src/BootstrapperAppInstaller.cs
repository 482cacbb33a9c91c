/*
 * Runs one Burn engine session for the selected installation mode and turns its callbacks into an
 * awaitable exit code and progress updates for the UI. InstallAsync attaches handlers to the
 * shared bootstrapper application, sets the engine variables that the mode needs through the
 * setInstallerProperty delegate, and calls engine.Plan. OnPlanComplete then calls engine.Apply,
 * and OnApplyComplete or OnExecuteProcessCancel completes the task source that InstallAsync
 * awaits. Progress uses a single 0–100 scale: the AccessDatabaseEngine package fills 0–20 and MSI
 * action data fills 20–100. Cancelling only raises a flag, and the next progress or MSI message
 * callback passes it to the engine once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DTMSetup.Registry;
using EmbeddedUI.Models;
using EmbeddedUI.Services;
using Microsoft.Extensions.Logging;
using WixToolset.BootstrapperApplicationApi;

namespace EmbeddedUI
{
    [ExcludeFromCodeCoverage]
    public class BootstrapperAppInstaller : IInstaller
    {
        private readonly IContainerFileLocator containerFileLocator;
        private readonly ILogger<BootstrapperAppInstaller> logger;
        private readonly IReadOnlyInstallFolder installFolderHandler;
        private readonly IEngine engine;
        /// <summary>
        /// Delegate called with an engine variable name and its string value; InstallAsync uses it
        /// to set each mode's variables before planning.
        /// </summary>
        private readonly SetInstallerProperty setInstallerProperty;
        private readonly SetupApplicationInfo setupApplicationInfo;
        /// <summary>
        /// Completed with the exit code and awaited by InstallAsync. It is created once per
        /// instance, so only the first result set on it is ever returned.
        /// </summary>
        private readonly TaskCompletionSource<int> tcs;
        /// <summary>
        /// Assigned in InstallAsync before engine.Plan so that the execute callbacks which report
        /// to it find it set.
        /// </summary>
        private IProgress<ProgressUpdateMessage> progress;
        /// <summary>
        /// Set after the first cancel request reaches the engine, so later callbacks do not ask
        /// again while the engine rolls back.
        /// </summary>
        private bool isRollback;
        private readonly GalmeRio bootstrapperApplication;

        /// <summary>
        /// Starts at NoRestart and is read and rewritten in OnApplyComplete.
        /// </summary>
        public RestartOptions InstallerRestartOption { get; set; }
            = RestartOptions.NoRestart;

        public BootstrapperAppInstaller(IEngine engine, SetInstallerProperty setInstallerProperty, SetupApplicationInfo setupApplicationInfo, IContainerFileLocator containerFileLocator, ILogger<BootstrapperAppInstaller> logger, IReadOnlyInstallFolder installFolderHandler, GalmeRio galmeRio)
        {
            this.engine = engine;
            this.setInstallerProperty = setInstallerProperty;
            this.setupApplicationInfo = setupApplicationInfo;
            this.containerFileLocator = containerFileLocator;
            this.logger = logger;
            this.installFolderHandler = installFolderHandler;
            this.bootstrapperApplication = galmeRio;
            tcs = new TaskCompletionSource<int>();
        }

        /// <summary>
        /// Stays 0 until OnApplyComplete copies the engine status or OnExecuteProcessCancel sets 2.
        /// </summary>
        public int ExitCode { get; private set; }
        public bool IsCanceled { get; private set; }
        /// <summary>
        /// Set only by OnApplyComplete, just before the awaited task is completed.
        /// </summary>
        public bool IsInstallationCompleted { get; private set; }
        /// <summary>
        /// Engine variable names written in InstallAsync for the target container folder, the
        /// source container folder and the installation root.
        /// </summary>
        public static string BurnContainerTargetPathName => "BOTARGETFOLDER";
        public static string BurnContainerSourcePathName => "BOSOURCEFOLDER";
        public static string BurnInstallRootFolderPathName => "INSTALLROOTFOLDER";

        /// <summary>
        /// The returned task finishes when OnApplyComplete or OnExecuteProcessCancel sets the task
        /// source's result, and it carries that exit code.
        /// </summary>
        public async Task<int> InstallAsync(IProgress<ProgressUpdateMessage> progress, CancellationToken cancellationToken)
        {
            logger.LogDebug("Planning action {0}...", setupApplicationInfo.InstallationMode);

            // If the token is already cancelled, Register runs OnCancel at once. OnCancel only
            // sets IsCanceled.
            cancellationToken.Register(OnCancel);

            this.progress = progress;

            // Handlers are attached before Plan because the planning callbacks, PlanComplete
            // included, come after it. Without PlanComplete nothing calls Apply and the awaited
            // task never completes.
            bootstrapperApplication.RollbackMsiTransactionBegin += OnRollbackMsiTransactionBegin;
            bootstrapperApplication.ExecutePackageBegin += OnExecutePackageBegin;
            bootstrapperApplication.ExecuteProcessCancel += OnExecuteProcessCancel;
            bootstrapperApplication.ExecutePackageComplete += OnExecutePackageComplete;
            bootstrapperApplication.ExecuteMsiMessage += OnExecuteMsiMessage;
            bootstrapperApplication.PlanComplete += OnPlanComplete;
            bootstrapperApplication.ApplyBegin += OnApplyBegin;
            bootstrapperApplication.ApplyComplete += OnApplyComplete;
            bootstrapperApplication.Progress += OnProgress;
            bootstrapperApplication.ExecuteProgress += OnExecuteProgress;
            bootstrapperApplication.PlanMsiPackage += OnPlanMsiPackage;
            bootstrapperApplication.PlanMsiFeature += OnPlanMsiFeature;
            bootstrapperApplication.DetectMsiFeature += OnDetectMsiFeature;

            switch (setupApplicationInfo.InstallationMode)
            {
                case InstallationMode.NoInstallationMode:
                    // When no mode is chosen, the engine plans with LaunchAction.Unknown and no
                    // variables are set.
                    engine.Plan(LaunchAction.Unknown);
                    break;

                case InstallationMode.Install:
                    var sourcePath = containerFileLocator.GetSourceContainerPath();
                    var targetPath = containerFileLocator.GetTargetContainerPath(sourcePath);
                    // The installation root is the nearest existing folder on the chosen install
                    // path. BOCLEANUP gets "True" or "False" from bool.TrueString or
                    // bool.FalseString.
                    setInstallerProperty(BurnInstallRootFolderPathName, GetInstallationFolderRoot());
                    setInstallerProperty(BurnContainerSourcePathName, sourcePath);
                    setInstallerProperty(BurnContainerTargetPathName, targetPath);
                    setInstallerProperty("BOCLEANUP", setupApplicationInfo.IsCleanup ? bool.TrueString : bool.FalseString);

                    logger.LogDebug("BOSOURCEFOLDER is equal to {0}", sourcePath);
                    logger.LogDebug("BOTARGETFOLDER is equal to {0}", targetPath);

                    engine.Plan(LaunchAction.Install);
                    break;

                case InstallationMode.Uninstall:
                    // REMOVE=ALL is the Windows Installer property that removes every feature. The
                    // container target comes from the registry rather than the locator, and the
                    // source is cleared.
                    setInstallerProperty("REMOVE", "ALL");
                    setInstallerProperty(BurnContainerSourcePathName, "");
                    setInstallerProperty(BurnContainerTargetPathName, RegistryHelper.GetRegistryContainerPath());
                    setInstallerProperty("BOLANGUAGE", RegistryHelper.GetRegistrySetupLanguage().ToString());
                    setInstallerProperty("BOCLEANUP", setupApplicationInfo.IsCleanup ? bool.TrueString : bool.FalseString);

                    logger.LogDebug("BOTARGETFOLDER is equal to {0}", RegistryHelper.GetRegistryContainerPath());

                    engine.Plan(LaunchAction.Uninstall);
                    break;

                case InstallationMode.RepairMaintenance:
                    // REINSTALL=ALL with REINSTALLMODE cmuse reinstalls every feature. It rewrites
                    // files that are missing, corrupt, older or of equal version, and also
                    // rewrites machine and user registry data and shortcuts.
                    setInstallerProperty("REINSTALL", "ALL");
                    setInstallerProperty("REINSTALLMODE", "cmuse");
                    setInstallerProperty(BurnContainerTargetPathName, RegistryHelper.GetRegistryContainerPath());
                    setInstallerProperty("BOLANGUAGE", RegistryHelper.GetRegistrySetupLanguage().ToString());
                    setInstallerProperty("BOVERIFY", "0");

                    engine.Plan(LaunchAction.Repair);
                    break;

                case InstallationMode.Update:
                    // A Modify run takes its containers from the locator, as Install does.
                    // REINSTALLMODE cmuso replaces only files that are missing or older, where
                    // repair's cmuse also replaces files of equal version.
                    var updateSrcPath = containerFileLocator.GetSourceContainerPath();

                    setInstallerProperty(BurnContainerSourcePathName, updateSrcPath);
                    setInstallerProperty(BurnContainerTargetPathName, containerFileLocator.GetTargetContainerPath(updateSrcPath));
                    setInstallerProperty("REMOVE", "");
                    setInstallerProperty("REINSTALLMODE", "cmuso");
                    setInstallerProperty("BOCLEANUP", setupApplicationInfo.IsCleanup ? bool.TrueString : bool.FalseString);

                    engine.Plan(LaunchAction.Modify);
                    break;

                case InstallationMode.UpdateReplace:
                    // UpdateReplace and Layout are planned directly with no engine variables set.
                    engine.Plan(LaunchAction.UpdateReplace);
                    break;

                case InstallationMode.Layout:
                    engine.Plan(LaunchAction.Layout);
                    break;
            }

            // The result comes later through OnApplyComplete or OnExecuteProcessCancel, not from
            // Plan.
            return await tcs.Task;
        }

        private void OnDetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
        {
            logger.LogInformation("OnDetectMsiFeature Package: {0}, Feature: {1}, State: {2}", e.PackageId, e.FeatureId, e.State);
        }

        private void OnPlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            logger.LogDebug("OnPlanMsiFeature, Package: {0}, Feature: {1}, State: {2}", e.PackageId, e.FeatureId, e.State.ToString());

            // The engine's planned state is overridden only in Update and RepairMaintenance, and
            // only for the ContainerUpdate feature of DTMSetupMSI. Every other feature keeps what
            // the engine chose.
            if (setupApplicationInfo.InstallationMode is not (InstallationMode.Update or InstallationMode.RepairMaintenance))
            {
                return;
            }

            if (e.PackageId == "DTMSetupMSI" && e.FeatureId == "ContainerUpdate")
            {
                logger.LogInformation("Force ContainerUpdate");
                // A feature with no recorded state on the bootstrapper application is planned
                // Absent.
                if (!bootstrapperApplication.DtmSetupMsiPackageFeaturesState.ContainsKey(e.FeatureId))
                {
                    e.State = FeatureState.Absent;
                    return;
                }

                var state = bootstrapperApplication.DtmSetupMsiPackageFeaturesState[e.FeatureId];

                // The recorded state is flipped: Unknown or Absent becomes Local, and Local or any
                // other state becomes Absent. For example, a recorded Local plans ContainerUpdate
                // as Absent.
                switch (state)
                {
                    case FeatureState.Unknown:
                    case FeatureState.Absent:
                        e.State = FeatureState.Local;
                        break;
                    case FeatureState.Local:
                        e.State = FeatureState.Absent;
                        break;
                    default:
                        e.State = FeatureState.Absent;
                        break;
                }
            }
        }

        private void OnPlanMsiPackage(object sender, PlanMsiPackageEventArgs e)
        {
            logger.LogInformation("OnPlanMsiPackage Package: {0}, Action: {1}, MSI Property: {2}", e.PackageId, e.Action, e.ActionMsiProperty);
        }

        private void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            logger.LogInformation("OnExecutePackageComplete Package: {0}", e.PackageId);
        }

        private void OnRollbackMsiTransactionBegin(object sender, RollbackMsiTransactionBeginEventArgs e)
        {
            logger.LogInformation("OnRollbackMsiTransactionBegin ID: {0}", e.TransactionId);
        }

        private void OnProgress(object sender, ProgressEventArgs e)
        {
            // Both percentages are only logged here; UI progress comes from OnExecuteProgress and
            // OnExecuteMsiMessage.
            logger.LogInformation("OnProgress overall: {0}% package: {1}%", e.OverallPercentage, e.ProgressPercentage);

            // Setting e.Cancel asks the engine to cancel. isRollback keeps this handler and the
            // others from asking again.
            if (IsCanceled && !isRollback)
            {
                logger.LogInformation("OnProgress(cancel)");
                e.Cancel = true;
                isRollback = true;
            }
        }

        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            logger.LogInformation("ExecuteProgress Bundle: {0}%, Package: {1}%", e.OverallPercentage, e.ProgressPercentage);

            // Only AccessDatabaseEngine reports here, scaled into the first 20%. For example, 50%
            // gives (int)(50 * 0.2) = 10 for both the package and the total.
            if (e.PackageId == "AccessDatabaseEngine")
            {
                var percent = (int)(e.ProgressPercentage * 0.2);

                // Report 0-20% for Access Database Engine package
                progress.Report(new ProgressUpdateMessage()
                {
                    PackageProgress = percent,
                    TotalProgress = percent
                });
            }

            if (IsCanceled && !isRollback)
            {
                logger.LogInformation("OnExecuteProgress(cancel)");
                e.Cancel = true;
                isRollback = true;
            }
        }

        private void OnExecutePackageBegin(object sender,
            ExecutePackageBeginEventArgs e)
        {
            logger.LogInformation("OnExecutePackageBegin Package: {0}", e.PackageId);

            // Reports the starting package's id with -1 for both progress values instead of a
            // percentage.
            progress.Report(new ProgressUpdateMessage()
            {
                PackageProgress = -1,
                TotalProgress = -1,
                PackageMessage = e.PackageId
            });
        }

        private void OnExecuteProcessCancel(object sender, ExecuteProcessCancelEventArgs e)
        {
            logger.LogInformation("OnExecuteProcessCancel Package: {0}", e.PackageId);

            // set a cancelled exit code
            ExitCode = 2;
            // The task completes with exit code 2 at once, without waiting for OnApplyComplete.
            StopExecution();
        }

        private void OnExecuteMsiMessage(object sender,
            ExecuteMsiMessageEventArgs e)
        {
            // Null text or data are replaced with empty values, so the log format and the parser
            // get non-null input.
            string message = e.Message ?? string.Empty;
            IEnumerable<string> data = e.Data ?? Enumerable.Empty<string>();
            // The inner format puts the message type first, then the text and the joined data in
            // parentheses, as in "ActionData: text (a, b)".
            logger.LogInformation("OnExecuteMsiMessage : {0}", string.Format("{2}: {0} ({1})", message, string.Join(", ", data), e.MessageType));

            if (e.MessageType == InstallMessage.ActionData)
            {
                // Only ActionData messages that the parser can read move the progress bar; a null
                // result is ignored.
                var result = WindowsInstallerMessageParser.ParseActionData(message);
                if (result is not null)
                {
                    // Maps the action's progress onto 20–100, after the Access Database Engine's
                    // share. For example, 50 gives (int)(50 * 0.8 + 20) = 60, 0 gives 20 and 100
                    // gives 100.
                    var percent = (int)(result.Value.Progress * 0.8 + 20);

                    // Report 0-20% for Access Database Engine package (20) + current MSI package progress
                    progress.Report(new ProgressUpdateMessage()
                    {
                        PackageProgress = percent,

                        TotalProgress = percent,

                        PackageMessage = result.Value.ActionName
                    });
                }
            }

            // Cancels through the message result instead of e.Cancel. isRollback is shared with
            // the progress handlers, so only one of them sends the request.
            if (IsCanceled && !isRollback)
            {
                logger.LogInformation("OnExecuteMsiMessage(cancel)");
                e.Result = Result.Cancel;
                isRollback = true;
            }
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // With planning finished, Apply starts execution using the window handle that GalmeRio
            // exposes.
            engine.Apply(GalmeRio.Hwnd);
        }

        private void OnApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            logger.LogInformation("OnApplyBegin number of phases: {0}", e.PhaseCount);
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            logger.LogInformation("OnApplyComplete status: {0}", e.Status);

            // If OnExecuteProcessCancel already completed the task, the task keeps its result, but
            // ExitCode is still overwritten here.
            ExitCode = e.Status;

            // RestartRequired is kept. UnknownRestartType is kept only when the engine reports
            // RestartRequired and otherwise becomes NoRestart. Every other value, including the
            // NoRestart default, ends as NoRestart.
            switch (InstallerRestartOption)
            {
                case RestartOptions.UnknownRestartType:
                    InstallerRestartOption = e.Restart == ApplyRestart.RestartRequired ? RestartOptions.UnknownRestartType : RestartOptions.NoRestart;
                    break;

                case RestartOptions.RestartRequired:
                    InstallerRestartOption = RestartOptions.RestartRequired;
                    break;

                default:
                    InstallerRestartOption = RestartOptions.NoRestart;
                    break;
            }

            IsInstallationCompleted = true;
            StopExecution();
        }

        private void StopExecution()
        {
            // TrySetResult ignores later calls, so whichever callback stops execution first fixes
            // the awaited result.
            tcs.TrySetResult(ExitCode);
        }

        private void OnCancel()
        {
            logger.LogInformation("OnCancel invoked");
            IsCanceled = true;
        }

        private string GetInstallationFolderRoot()
        {
            // Walks up from the configured install path to the first folder that exists. For
            // example, for C:\A\B\C where only C:\A exists, it returns C:\A.
            var folder = installFolderHandler.Path;
            // A folder on a drive that does not exist has no existing ancestor: the root is then unset.
            while (folder != null && !Directory.Exists(folder)) folder = new DirectoryInfo(folder).Parent?.FullName;

            return folder;
        }
    }
}
