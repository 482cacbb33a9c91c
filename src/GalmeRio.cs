/*
 * Hosts a WiX bootstrapper application with a WPF wizard on top of the engine's event stream.
 * OnCreate stores the command, builds the dependency-injection container and then applies
 * command-line options (restart behaviour, /lang, INSTALLDIR) to the installer and engine.
 * OnDetectComplete records whether the bundle is already installed, picks a default culture when
 * none was requested, releases the _detectComplete task and starts navigation on BADispatcher. A
 * silent run instead waits on that task, validates prerequisites, runs the installer and exits
 * with its code. The service provider, isMaintenance, IsRequestedLanguageSet and the navigation
 * service are shared across these handlers, so OnCreate must finish before any detect or run
 * callback uses them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using ZenbeFen.SetupTooling.BoHelper.Exceptions;

using DotNetWindowsRegistry;

using EmbeddedUI.Models;
using EmbeddedUI.Services;
using EmbeddedUI.Services.SystemValidation;
using EmbeddedUI.ViewModels;
using EmbeddedUI.Views;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using WixToolset.BootstrapperApplicationApi;

namespace EmbeddedUI
{
    /// <summary>
    /// WPF WiX BA.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class GalmeRio : BootstrapperApplication
    {
        /// <summary>
        /// Key looked up in the parsed command-line variables; the dictionary built from them uses
        /// the default ordinal comparer, so the key must appear in exactly this case.
        /// </summary>
        private const string CommandLineParameterInstallDir = "INSTALLDIR";
        /// <summary>
        /// Completed in OnDetectComplete and awaited by RunActionSilently; a TaskCompletionSource
        /// takes one result, so detection is expected to complete once per instance.
        /// </summary>
        protected TaskCompletionSource<bool> _detectComplete = new TaskCompletionSource<bool>();

        /// <summary>
        /// Stays null until NavigateToMainScreenAsync resolves it; the closing and
        /// unhandled-exception handlers treat null as "UI not ready".
        /// </summary>
        private INavigationService _navigationService;
        /// <summary>
        /// False until OnDetectComplete reads WixBundleInstalled, so GetInstallMode and navigation
        /// give fresh-install answers if used earlier.
        /// </summary>
        private bool isMaintenance;

        protected IServiceProvider serviceProvider;

        private Application app;
        private ILogger logger;
        private IInstaller installer;

        /// <summary>
        /// True only after /lang named a supported LCID; it suppresses the default culture choice
        /// and lets the wizard skip its language page.
        /// </summary>
        private bool IsRequestedLanguageSet { get; set; }

        /// <summary>
        /// Value that indicates whether the bootstrapper application is attached to the console window.
        /// </summary>
        internal bool AttachedToConsole { get; set; }

        /// <summary>
        /// Gets the dispatcher that should be used for all UX updates.
        /// </summary>
        public Dispatcher BADispatcher { get; private set; }

        /// <summary>
        /// Gets the main window of the bootstrapper apllication.
        /// </summary>
        public MainWindow MainWindow { get; private set; }

        public IBootstrapperCommand Command { get; private set; }

        /// <summary>
        /// Keyed by feature id and filled by OnDetectMsiFeature; a later report for the same
        /// feature overwrites the earlier state.
        /// </summary>
        public Dictionary<string, FeatureState> DtmSetupMsiPackageFeaturesState { get; private set; }

        /// <summary>
        /// Static so other code can use the window handle as an owner; it is IntPtr.Zero until
        /// InitMainWindow forces the handle into existence.
        /// </summary>
        public static IntPtr Hwnd { get; private set; } = IntPtr.Zero;

        /// <summary>
        /// Null while Command is unset; RegisterTypes reads it after OnCreate assigns Command, so
        /// the resource readers receive the working folder.
        /// </summary>
        protected virtual string ResourcePath => Command?.BootstrapperWorkingFolder;

        /// <summary>
        /// Every engine call in this class goes through this property, so a derived class can
        /// supply a different engine.
        /// </summary>
        protected virtual IEngine Engine => engine;

        /// <summary>
        /// Override to return back to the calling bootstrapper application.
        /// </summary>
        protected override void Run()
        {
            try
            {
                this.InternalRun();
            }
            catch (Exception ex)
            {
                // Any exception from the run path is logged and turned into engine exit code -1
                // instead of escaping Run.
                this.logger.LogError(ex, "Bootstrapper application failed to run.");
                this.Engine.Quit(-1);
            }
        }

        private async void RunActionSilently(object sender, System.Windows.StartupEventArgs e)
        {
            // Installer threads can't be awaited on within the bootstrapper application thread
            // to avoid BA being frozen.

            // Wait until packages detection is completed.
            await _detectComplete.Task;

            // Detaches itself so the silent action runs only once even if Startup is raised again.
            app.Startup -= RunActionSilently;

            // Only Install and Modify run prerequisite checks here; repair, uninstall and other
            // actions go straight to the installer.
            if (Command.Action == LaunchAction.Install || Command.Action == LaunchAction.Modify)
            {
                if (!await this.RunSystemValidationAsync())
                {
                    logger.LogDebug("System validation failed. Shutting down the app...");

                    app.Shutdown(-1);

                    return;
                }
            }

            // Singleton built by AppInfoFactory; setting the mode here is what the installer later
            // reads.
            var applicationInfo = serviceProvider.GetRequiredService<SetupApplicationInfo>();

            // The info should be available from Detect.
            applicationInfo.InstallationMode = this.GetInstallMode(Command.Action);

            // Use progress to log asynchronous installation progress.
            Progress<ProgressUpdateMessage> progress = new Progress<ProgressUpdateMessage>(m =>
            {
                // Progress<T> posts this callback to the synchronization context captured when it
                // was constructed, so updates are logged asynchronously rather than on the
                // installer's thread.
                logger.LogDebug("Action progress {0}%", m.TotalProgress);
            });

            this.logger.LogDebug("Launch action: {0}, Install mode: {1} ...", Command.Action, applicationInfo.InstallationMode);

            // The installer's integer result becomes the WPF application's exit code below.
            int result = await this.installer.InstallAsync(progress, CancellationToken.None);

            this.logger.LogDebug("Action done. Exit code {0}", result);

            app.Shutdown(result);
        }

        /// <summary>
        /// Removes a fixed folder under the user's temp path, recursively, on every destroy
        /// including a reload.
        /// </summary>
        private void OnDestroy(object sender, DestroyEventArgs e)
        {
            this.logger.LogDebug("OnDestroy. Bootstrapper application is being reloaded: {0}.", e.Reload);

            var tempDirectoryPath = Path.Combine(Path.GetTempPath(), "DTMLibrary");

            if (Directory.Exists(tempDirectoryPath))
            {
                Directory.Delete(tempDirectoryPath, true);
            }

            // Detaches both handlers so no further feature or destroy events reach this instance
            // after teardown.
            this.DetectMsiFeature -= this.OnDetectMsiFeature;
            this.Destroy -= OnDestroy;
        }

        private void OnDetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
        {
            this.logger.LogDebug("OnDetectMsiFeature Package: {0}, Feature: {1}, State: {2}", e.PackageId, e.FeatureId, e.State);

            // The indexer inserts a new feature or replaces its previous state.
            this.DtmSetupMsiPackageFeaturesState[e.FeatureId] = e.State;
        }

        protected override void OnError(WixToolset.BootstrapperApplicationApi.ErrorEventArgs args)
        {
            base.OnError(args);

            // The null-conditional guard matters because an error can be reported before OnCreate
            // has resolved the logger.
            this.logger?.LogError("Error Message: {0}, Code: {1}, Type: {2}", args.ErrorMessage, args.ErrorCode, args.ErrorType);
        }

        /// <summary>
        /// The order matters: Command must be set before RegisterTypes because ResourcePath reads
        /// it, and ValidateOnBuild makes container construction fail at once if any registered
        /// service cannot be constructed.
        /// </summary>
        protected override void OnCreate(CreateEventArgs args)
        {
            base.OnCreate(args);

            this.Command = args.Command;

            var services = this.RegisterTypes(new ServiceCollection());

            this.serviceProvider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });

            this.logger = this.serviceProvider.GetService<ILogger<GalmeRio>>();

            // Resolved before CommandLineHandle because the restart option is written onto this
            // installer instance.
            this.installer = this.serviceProvider.GetRequiredService<IInstaller>();

            this.CommandLineHandle();
        }

        private void CommandLineHandle()
        {
            try
            {
                // A null parse result means no options to apply, leaving the installer's restart
                // option untouched.
                var command = this.Command.ParseCommandLine();

                if (command == null)
                {
                    return;
                }

                // Never maps to Suppress, Always to AutomaticAtEnd, and every other value,
                // including prompt, to PromptAtEnd.
                switch (command.Restart)
                {
                    case Restart.Never:
                        installer.InstallerRestartOption = RestartOptions.Suppress;
                        break;
                    case Restart.Always:
                        installer.InstallerRestartOption = RestartOptions.AutomaticAtEnd;
                        break;
                    default:
                        installer.InstallerRestartOption = RestartOptions.PromptAtEnd;
                        break;
                }

                // Runs before the variable check so /lang takes effect even when no name=value
                // variables were passed.
                ParseLanguageOption();

                if (command.Variables.Length == 0)
                {
                    return;
                }

                // A duplicate variable name throws here; the catch below logs it, and INSTALLDIR
                // is then not applied.
                var variables = command.Variables.ToDictionary(x => x.Key, x => x.Value);

                SetInstallDirectory(variables);
            }
            catch (Exception ex)
            {
                // Parsing problems only produce a warning; options already applied before the
                // failure remain in effect.
                logger.LogWarning(ex, "CommandLineHandle: Fail to parse command line: '{0}'. Error: {1}", this.Command.CommandLine, ex.Message);
            }
        }

        private void SetInstallDirectory(Dictionary<string, string> variables)
        {
            if (!variables.ContainsKey(CommandLineParameterInstallDir))
            {
                return;
            }

            // The true argument stores the value as a formatted string in the engine variable.
            this.Engine.SetVariableString("InstallFolder", variables[CommandLineParameterInstallDir], true);
        }

        /// <summary>
        /// For example "/lang 1033" or "-lang=1033" yields lcid 1033; the culture is switched only
        /// if the localization service lists a culture with that LCID.
        /// </summary>
        private void ParseLanguageOption()
        {
            if (!this.HasCommandLineOption<int>("lang", out int lcid))
            {
                return;
            }

            var localizationService = serviceProvider.GetRequiredService<WixLocalizationService>();

            if (!localizationService.SupportedCultures.Any(culture => culture.LCID == lcid))
            {
                this.logger.LogDebug("LCID '{0}' not supported.", lcid);

                return;
            }

            // GetCultureInfo returns a cached read-only culture for the LCID.
            localizationService.SetCurrentCulture(CultureInfo.GetCultureInfo(lcid));

            this.IsRequestedLanguageSet = true;
        }

        protected override void OnDetectRelatedBundlePackage(DetectRelatedBundlePackageEventArgs args)
        {
            this.logger.LogDebug("OnDetectRelatedBundlePackage Package: {0}, Version: {1}, Relation: {2}", args.PackageId, args.Version, args.RelationType);

            base.OnDetectRelatedBundlePackage(args);
        }

        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            base.OnDetectComplete(args);

            this.logger.LogDebug("Detect status: {0}, Package: {1}", args.Status, this.Engine.PackageCount);

            // A non-zero WixBundleInstalled means this bundle is already installed, which selects
            // maintenance behaviour.
            this.isMaintenance = this.Engine.GetVariableNumeric("WixBundleInstalled") != 0;

            if (!this.IsRequestedLanguageSet)
            {
                // The default culture depends on maintenance mode and is skipped when /lang
                // already chose one.
                this.serviceProvider.GetRequiredService<SetupWizardPreference>().SetDefaultCulture(this.isMaintenance);
            }

            // Releases a waiting silent run before UI navigation starts.
            this._detectComplete.SetResult(true);

            // Invoke returns once the async lambda reaches its first await; the rest continues on
            // the dispatcher, and TryNavigateToMainScreenAsync catches its own exceptions so none
            // escape the lambda.
            BADispatcher.Invoke(async () => await this.TryNavigateToMainScreenAsync());
        }

        /// <summary>
        /// Any navigation failure ends the application with exit code -1 after logging.
        /// </summary>
        private async Task TryNavigateToMainScreenAsync()
        {
            try
            {
                await NavigateToMainScreenAsync();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to navigate to main screen.");

                app.Shutdown(-1);
            }
        }

        /// <summary>
        /// Help shows the language page in Help mode; maintenance shows the maintenance page and,
        /// for Repair or Uninstall, moves on to progress; a fresh install opens progress when
        /// passive or the language page otherwise.
        /// </summary>
        private async Task NavigateToMainScreenAsync()
        {
            // Assigning the field here marks the UI as ready for OnMainWindowClosing and
            // OnAppUnhandledException.
            this._navigationService = this.serviceProvider.GetRequiredService<INavigationService>();

            if (Command.Action == LaunchAction.Help)
            {
                this._navigationService.Configure(InstallationMode.Help, isPassive: false);

                await this._navigationService.NavigateTo(LanguageSelectionViewModel.Route);
            }
            else if (this.isMaintenance)
            {
                await this._navigationService.NavigateTo(MaintenanceViewModel.Route);

                if (Command.Action == LaunchAction.Repair || Command.Action == LaunchAction.Uninstall)
                {
                    // Configure is called before navigating so the progress page starts with the
                    // mode matching the requested action.
                    this._navigationService.Configure(this.GetInstallMode(Command.Action), isPassive: false);

                    await this._navigationService.NavigateTo("page:Progress");
                }
            }
            else
            {
                // Only a passive fresh install runs prerequisite checks at this point; a failure
                // shuts the app with -1 before any page is shown.
                if (Command.Display == Display.Passive && !await this.RunSystemValidationAsync())
                {
                    logger.LogDebug("System validation failed. Shutting down the app...");

                    app.Shutdown(-1);

                    return;
                }

                this._navigationService.Configure(InstallationMode.I, isPassive: Command.Display == Display.Passive);

                var route = Command.Display == Display.Passive ? "page:Progress" : LanguageSelectionViewModel.Route;

                await this._navigationService.NavigateTo(route);
            }

            // When /lang already chose a language on a fresh install, the wizard's language page is
            // skipped by moving straight on to the license page; a passive run stays on progress.
            if (Command.Action == LaunchAction.Install && !this.isMaintenance && this.IsRequestedLanguageSet && Command.Display != Display.Passive)
            {
                await this._navigationService.NavigateTo(LicenseAgreementViewModel.Route);
            }
        }

        /// <summary>
        /// The property delegates write engine variables as formatted strings and read them back
        /// through FormatString, so bracketed variable references in a stored value are expanded on
        /// read.
        /// </summary>
        protected virtual IServiceCollection RegisterTypes(IServiceCollection services)
        {
            var setInstallerProperty = new SetInstallerProperty((propName, propValue) =>
                {
                    this.Engine.SetVariableString(propName, propValue, true);
                });

            var getInstallerProperty = new GetInstallerProperty(propName =>
                {
                    return this.Engine.FormatString(this.Engine.GetVariableString(propName));
                });

            // This instance is registered under its own type, BootstrapperApplication and
            // IDefaultBootstrapperApplication so all three resolve to the same object.
            services.AddSingleton(this);
            services.AddSingleton(this.Engine);
            services.AddSingleton<BootstrapperApplication>(this);
            services.AddSingleton<IDefaultBootstrapperApplication>(this);

            // Custom actions helpers
            services.AddSingleton<IFolderBrowserDialogService, FolderBrowserDialogService>();
            services.AddSingleton<IFeatureProvider, FeatureProvider>();
            services.AddSingleton<IDriveInfoProvider, DriveInfoProvider>();
            services.AddSingleton<IInstallFolderValidator, InstallFolderHandler>();
            services.AddSingleton<IInstallFolderHandler, InstallDirectory>();
            services.AddSingleton<IReadOnlyInstallFolder, InstallDirectory>();
            services.AddSingleton<IStringLocalizerFactory, WxlStringLocalizerFactory>();
            services.AddTransient(provider => new WUApiLib.SystemInformation());
            // Transient IStringLocalizer created by the registered factory with empty name and
            // location; GetErrorMessage resolves it through this registration.
            services.AddTransient(provider => provider.GetRequiredService<IStringLocalizerFactory>().Create("", ""));

            services.AddSingleton<SetupWizardPreference>();
            services.AddSingleton<IInstaller, BootstrapperAppInstaller>();
            services.AddSingleton<INavigationService, SetupNavigationService>();
            services.AddSingleton<IDialogService, DialogService>();
            services.AddSingleton<ICancelDialogBox, CancelDialogBox>();

            // AppInfoFactory runs on first resolution and then is cached, so engine variables are
            // read once at that moment.
            services.AddSingleton(AppInfoFactory);
            services.AddSingleton<IProcessWrapper, ProcessWrapper>();
            services.AddSingleton<IMutexWrapper, MutexWrapper>();
            services.AddSingleton<IMigrationFileReader, MigrationFileReader>();
            services.AddSingleton<IRegistry, WindowsRegistry>();
            // Created eagerly with ResourcePath, so Command must already be set when RegisterTypes
            // runs.
            services.AddSingleton<IResourceReader>(new SetupResourceReader(this.ResourcePath));
            services.AddSingleton<IContainerFileLocator, ContainerHelper>();
            services.AddSingleton(setInstallerProperty);
            services.AddSingleton(getInstallerProperty);
            services.AddSingleton<WixLocalizationService>(new WixLocalizationService(this.ResourcePath, setInstallerProperty));
            // Forwards ILocalizationService to the one WixLocalizationService instance registered
            // above instead of creating a second one.
            services.AddSingleton<ILocalizationService, WixLocalizationService>(provider => provider.GetRequiredService<WixLocalizationService>());

            services.AddSingleton<MainWindow>();

            services.AddLogging(this.ConfigureLogger);

            services.AddPrerequisiteCheck<NoPendingRebootCheck>();
            services.AddPrerequisiteCheck<InstallationRunningCheck>();
            // The configure callback adds name pairs to the check's ProcessToCheck list.
            services.AddPrerequisiteCheck<RunningProcessCheck>(check =>
            {
                check.ProcessToCheck.Add(("FMPFrame", "FieldCare"));
                check.ProcessToCheck.Add(("PACTware", "PACTware"));
            });

            // check for lower version of DTM Library already installed
            services.AddPrerequisiteCheck<EarlierDtmLibraryCheck>();

            // check for higher version of DTM Library already installed
            services.AddPrerequisiteCheck<NewerDtmLibraryCheck>();

            // Each view and view model pair is bound to a route string; NavigateTo calls elsewhere
            // must use exactly these strings, such as "page:Progress".
            services.AddNavigation<LanguageSelectionView, LanguageSelectionViewModel>(LanguageSelectionViewModel.Route);
            services.AddNavigation<MaintenanceView, MaintenanceViewModel>(MaintenanceViewModel.Route);
            services.AddNavigation<LicenseAgreementView, LicenseAgreementViewModel>(LicenseAgreementViewModel.Route);
            services.AddNavigation<ProgressView, ProgressViewModel>("page:Progress");
            services.AddNavigation<ExitView, ExitViewModel>("page:exit");
            services.AddNavigation<FatalErrorView, FatalErrorViewModel>("page:fatalerror");
            services.AddNavigation<OverviewProductPage, PreInstallationSummaryViewModel>("page:summary");
            services.AddNavigation<SelectProductPage, SelectProductPageViewModel>("page:select");
            services.AddNavigation<HelpView, HelpPageViewModel>("page:help");
            services.AddNavigation<SystemValidationPage, SystemValidationPageViewModel>(SystemValidationPageViewModel.Route);

            return services;
        }

        protected virtual void ConfigureLogger(ILoggingBuilder builder)
        {
            // LOGTOCONSOLE is set to "1", unformatted, only when attached to a console and the
            // -logtoconsole switch is present.
            if (this.AttachedToConsole && this.HasCommandLineOption("logtoconsole"))
            {
                this.Engine.SetVariableString("LOGTOCONSOLE", "1", false);
            }

            // Set the min log level to Debug.
            builder.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Debug);

            // Add the bootstrapper application logger to the service collection.
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, BootstrapperLoggerProvider>(_ => new BootstrapperLoggerProvider(this.Engine)));
        }

        /// <summary>
        /// ValueOrDefault falls back on null or empty; an empty WixBundleName gives the fixed
        /// product name, and an empty original source folder gives the process's current directory.
        /// </summary>
        protected virtual SetupApplicationInfo AppInfoFactory(IServiceProvider serviceProvider)
        {
            string ValueOrDefault(string value, string defaultValue)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }

                return defaultValue;
            }

            return new SetupApplicationInfo
            {
                ProductName = ValueOrDefault(this.Engine.GetVariableString("WixBundleName"), "DeviceDTM Library"),
                CurrentDirectory = ValueOrDefault(this.Engine.GetVariableString("WixBundleOriginalSourceFolder"), Environment.CurrentDirectory),
            };
        }

        /// <summary>
        /// Sizes the window to a fixed 960×600, centres it and forbids resizing; EnsureHandle
        /// creates the native handle before the window is shown so Hwnd is usable immediately.
        /// </summary>
        private void InitMainWindow()
        {
            this.MainWindow = this.serviceProvider.GetRequiredService<MainWindow>();
            this.MainWindow.Width = 960;
            this.MainWindow.Height = 600;
            this.MainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.MainWindow.Title = this.serviceProvider.GetRequiredService<SetupApplicationInfo>().ProductName;
            this.MainWindow.ResizeMode = ResizeMode.NoResize;
            this.MainWindow.Closing += OnMainWindowClosing;

            Hwnd = new WindowInteropHelper(this.MainWindow).EnsureHandle();
        }

        /// <summary>
        /// On any other page closing asks the cancel dialog; only the continue callback sets
        /// e.Cancel, and that takes effect only if the callback runs before this handler returns.
        /// </summary>
        private void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            // do not handle window closing event, if we are not yet ready
            if (this._navigationService == null
                || this._navigationService.CurrentSource == string.Empty
                || this._navigationService.CurrentSource == "page:exit"
                || this._navigationService.CurrentSource == "page:help"
                || this._navigationService.CurrentSource == "page:fatalerror")
            {
                return;
            }

            this.serviceProvider.GetRequiredService<ICancelDialogBox>().Show(
                showWelcomeInDuringInstallationMessage: true,
                cancel: CancelDialogBox.DoNothing,
                continueInstallation: () => e.Cancel = true);
        }

        private void OnAppUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The handler detaches itself next so an exception thrown while showing the fatal
            // error page is not routed here again.
            this.logger.LogError(e.Exception, "OnAppUnhandledException. Unhandled exception thrown.");

            app.DispatcherUnhandledException -= this.OnAppUnhandledException;

            if (this._navigationService != null)
            {
                var setupApplicationInfo = this.serviceProvider.GetService<SetupApplicationInfo>();

                if (setupApplicationInfo != null)
                {
                    setupApplicationInfo.LastError = GetErrorMessage(e.Exception);
                }

                // Navigation is awaited synchronously on the dispatcher thread; the exception is
                // marked handled only when a navigation service exists, otherwise it stays
                // unhandled.
                this._navigationService.NavigateTo("page:fatalerror").GetAwaiter().GetResult();

                e.Handled = true;
            }
        }

        /// <summary>
        /// Cases are tested in order: an initialization error with a Status uses its message, else
        /// one with an inner exception uses that message; an update error uses its inner message or
        /// null; anything else gives an empty string.
        /// </summary>
        private string GetErrorMessage(Exception setupException)
        {
            var localizer = this.serviceProvider.GetService<IStringLocalizer>();

            switch (setupException)
            {
                case ContainerInitializationException containerException when containerException.Status != null:
                {
                    return localizer.GetString("ErrorMessage_ContainerInitializeFailed", containerException.Status.Message);
                }

                case ContainerInitializationException containerException when containerException.InnerException != null:
                {
                    return localizer.GetString("ErrorMessage_ContainerInitializeFailed", containerException.InnerException.Message);
                }

                case ContainerUpdateException containerException: return localizer.GetString("ErrorMessage_SetFeatureListFailed", containerException.InnerException?.Message);
            }

            return string.Empty;
        }

        private bool HasCommandLineOption(string option)
        {
            // Matches the option at the start or after whitespace, prefixed by -, / or --,
            // case-insensitively, ending at a word boundary: "/LogToConsole" matches but
            // "-logtoconsolex" does not; a match taking over two seconds throws a timeout
            // exception.
            return Regex.IsMatch(this.Command.CommandLine, $"(^|\\s)(-|\\/|--){option}\\b", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(2));
        }

        private bool HasCommandLineOption<T>(string option, out T arg)
            where T : IConvertible
        {
            // The value must follow a space or "=" and consist of word characters up to the end or
            // whitespace, so "-lang=1033" captures "1033" while "-lang=10.3" does not match.
            var match = Regex.Match(this.Command.CommandLine, $"(^|\\s)(-|\\/|--){option}( |=)(\\w+)($|\\s)", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(2));

            if (!match.Success)
            {
                arg = default;

                return false;
            }

            // Group 4 is the captured word; a value that does not convert to T is logged and counts
            // as no option, so the rest of the command line still applies.
            try
            {
                arg = (T)Convert.ChangeType(match.Groups[4].Value, typeof(T));
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                this.logger.LogWarning("Option '{0}' has an invalid value '{1}'.", option, match.Groups[4].Value);
                arg = default;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Install maps to U when the bundle is already installed, so the answer depends on
        /// detection having run; Unknown and any unlisted action give None.
        /// </summary>
        private InstallationMode GetInstallMode(LaunchAction action)
        {
            return action switch
            {
                LaunchAction.Unknown => InstallationMode.None,
                LaunchAction.Layout => InstallationMode.CacheDownload,
                LaunchAction.Uninstall => InstallationMode.Uninstall,
                LaunchAction.Install => this.isMaintenance ? InstallationMode.U : InstallationMode.I,
                LaunchAction.Modify => InstallationMode.U,
                LaunchAction.Repair => InstallationMode.Repair,
                _ => InstallationMode.None,
            };
        }

        protected override void OnShutdown(ShutdownEventArgs args)
        {
            // Example: /restart always sets AutomaticAtEnd, and once the installer reports
            // completion the engine is asked to restart at shutdown.
            if (this.IsRestartNeeded())
            {
                this.logger.LogDebug("OnShutdown. Restart system is started.");

                args.Action = BOOTSTRAPPER_SHUTDOWN_ACTION.BOOTSTRAPPER_SHUTDOWN_ACTION_RESTART;
            }
        }

        private bool IsRestartNeeded()
        {
            return this.installer.InstallerRestartOption == RestartOptions.AutomaticAtEnd && this.installer.IsInstallationCompleted;
        }

        /// <summary>
        /// Runs all registered checks concurrently; a faulted check makes the await throw to the
        /// caller, an empty check list returns true, and only the first failed result's detail is
        /// logged.
        /// </summary>
        private async Task<bool> RunSystemValidationAsync()
        {
            var checks = this.serviceProvider.GetRequiredService<IEnumerable<IPrerequisiteCheck>>().ToArray();
            var tasks = checks.Select(x => x.ValidateAsync()).ToArray();

            await Task.WhenAll(tasks);

            var failed = Array.Find(tasks, x => x.Status == TaskStatus.RanToCompletion && x.Result.Status == CheckResultStatus.Failed);

            if (failed != null)
            {
                this.logger.LogDebug("System validation failed. Error '{0}'.", failed.Result.Detail);

                return false;
            }

            return true;
        }
    }
}
