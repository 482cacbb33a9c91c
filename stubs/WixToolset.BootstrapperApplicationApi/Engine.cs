// Stand-in for the Burn engine (the host of a WiX bootstrapper application), which is not here.
// It holds the variables, writes the log and, for the packages and features of the bundle data
// (BootstrapperApplicationData.xml in the working folder), raises the detect, plan and apply events
// in Burn's order on another thread, returning at once as Burn's engine thread does.
// Nothing is installed: the packages' work is only reported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WixToolset.BootstrapperApplicationApi
{
    public interface IEngine
    {
        int PackageCount { get; }

        void Detect();

        void Plan(LaunchAction action);

        void Apply(IntPtr hwndParent);

        void Log(LogLevel level, string message);

        bool ContainsVariable(string name);

        string GetVariableString(string name);

        long GetVariableNumeric(string name);

        void SetVariableString(string name, string value, bool formatted);

        string FormatString(string format);

        void Quit(int exitCode);
    }

    public sealed class Engine : IEngine
    {
        /// <summary>ERROR_INSTALL_USEREXIT: the status of an apply that a handler cancelled.</summary>
        private const int UserExit = 1602;

        private readonly BootstrapperApplication _application;
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();
        private readonly List<string> _packages;
        private readonly List<(string Package, string Feature)> _features;
        private readonly Dictionary<(string Package, string Feature), FeatureState> _plannedFeatures = new Dictionary<(string Package, string Feature), FeatureState>();
        private readonly string _logFile;

        public Engine(BootstrapperApplication application, IBootstrapperCommand command)
        {
            _application = application;

            var data = XDocument.Load(Path.Combine(command.BootstrapperWorkingFolder, "BootstrapperApplicationData.xml"));
            _packages = Elements(data, "WixPackageProperties").Select(x => (string)x.Attribute("Package")).ToList();
            _features = Elements(data, "WixPackageFeatureInfo").Select(x => ((string)x.Attribute("Package"), (string)x.Attribute("Feature"))).ToList();

            _logFile = (command as BootstrapperCommand)?.LogFile
                ?? Path.Combine(Path.GetTempPath(), $"Setup_{DateTime.Now:yyyyMMddHHmmss}.log");

            // Set by Burn itself, and by the bundle's own variable declarations.
            _variables["WixBundleOriginalSourceFolder"] = command.BootstrapperWorkingFolder;
            _variables["InstallFolder"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "DTMLibrary");
        }

        /// <summary>The code the application quit with.</summary>
        public int ExitCode { get; private set; }

        public int PackageCount => _packages.Count;

        /// <summary>
        /// Every feature is reported Absent, whatever is installed, and only feature and complete
        /// events are raised; Burn detects the real state and also raises begin and package events.
        /// </summary>
        public void Detect()
        {
            RunOnEngineThread(() =>
            {
                foreach (var (package, feature) in _features)
                {
                    _application.OnDetectMsiFeature(new DetectMsiFeatureEventArgs { PackageId = package, FeatureId = feature, State = FeatureState.Absent });
                }

                _application.OnDetectComplete(new DetectCompleteEventArgs { Status = 0 });
            });
        }

        public void Plan(LaunchAction action)
        {
            RunOnEngineThread(() =>
            {
                _plannedFeatures.Clear();

                foreach (var package in _packages)
                {
                    _application.OnPlanMsiPackage(new PlanMsiPackageEventArgs { PackageId = package, Action = action });
                }

                foreach (var feature in _features)
                {
                    // Every feature is proposed Local, or Absent on Uninstall, whatever its
                    // current state, where Burn starts from the detected state; a handler's change
                    // is kept for Apply.
                    var args = new PlanMsiFeatureEventArgs
                    {
                        PackageId = feature.Package,
                        FeatureId = feature.Feature,
                        State = action == LaunchAction.Uninstall ? FeatureState.Absent : FeatureState.Local,
                    };
                    _application.OnPlanMsiFeature(args);
                    _plannedFeatures[feature] = args.State;
                }

                _application.OnPlanComplete(new PlanCompleteEventArgs { Status = 0 });
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            RunOnEngineThread(() =>
            {
                var cancelled = false;
                _application.OnApplyBegin(new ApplyBeginEventArgs { PhaseCount = 1 });

                for (var i = 0; i < _packages.Count && !cancelled; i++)
                {
                    var package = _packages[i];
                    _application.OnExecutePackageBegin(new ExecutePackageBeginEventArgs { PackageId = package });

                    // Features planned to be installed report their progress as MSI ActionData.
                    var features = _features.Where(x => x.Package == package && _plannedFeatures[x] == FeatureState.Local).ToList();
                    for (var f = 0; f < features.Count && !cancelled; f++)
                    {
                        var message = new ExecuteMsiMessageEventArgs
                        {
                            PackageId = package,
                            MessageType = InstallMessage.ActionData,
                            Message = $"{features[f].Feature} {(f + 1) * 100 / features.Count}%",
                            Data = new[] { features[f].Feature },
                        };
                        _application.OnExecuteMsiMessage(message);
                        cancelled = message.Result == Result.Cancel;
                    }

                    var overall = (i + 1) * 100 / _packages.Count;
                    var executeProgress = new ExecuteProgressEventArgs { PackageId = package, ProgressPercentage = 100, OverallPercentage = overall };
                    _application.OnExecuteProgress(executeProgress);
                    var progress = new ProgressEventArgs { ProgressPercentage = 100, OverallPercentage = overall };
                    _application.OnProgress(progress);
                    cancelled |= executeProgress.Cancel || progress.Cancel;

                    _application.OnExecutePackageComplete(new ExecutePackageCompleteEventArgs { PackageId = package });
                }

                _application.OnApplyComplete(new ApplyCompleteEventArgs { Status = cancelled ? UserExit : 0, Restart = ApplyRestart.None });
            });
        }

        public void Log(LogLevel level, string message)
        {
            lock (_logFile)
            {
                File.AppendAllText(_logFile, $"[{DateTime.Now:yyyy-MM-ddTHH:mm:ss}] {level}: {message}{Environment.NewLine}");
            }
        }

        public bool ContainsVariable(string name)
        {
            lock (_variables)
            {
                return _variables.ContainsKey(name);
            }
        }

        public string GetVariableString(string name)
        {
            lock (_variables)
            {
                // A missing variable gives an empty string here, and 0 from GetVariableNumeric,
                // where Burn reports it as not found.
                return _variables.TryGetValue(name, out var value) ? value : string.Empty;
            }
        }

        public long GetVariableNumeric(string name)
        {
            return long.TryParse(GetVariableString(name), out var value) ? value : 0;
        }

        /// <summary>
        /// formatted is ignored, so the value is stored as written; in Burn it marks the value as a
        /// format string.
        /// </summary>
        public void SetVariableString(string name, string value, bool formatted)
        {
            lock (_variables)
            {
                _variables[name] = value;
            }
        }

        /// <summary>Replaces each [Name] with the variable's value; an unknown name gives an empty string.</summary>
        public string FormatString(string format)
        {
            return Regex.Replace(format ?? string.Empty, @"\[(\w+)\]", match => GetVariableString(match.Groups[1].Value));
        }

        /// <summary>
        /// Only records the code; Burn's Quit also ends the engine, so here Detect, Plan and Apply
        /// still work afterwards.
        /// </summary>
        public void Quit(int exitCode)
        {
            ExitCode = exitCode;
        }

        private static IEnumerable<XElement> Elements(XDocument data, string name)
        {
            return data.Descendants().Where(x => x.Name.LocalName == name);
        }

        /// <summary>
        /// Each call starts its own task, so a call made before the previous one finishes can run
        /// at the same time; Burn's single engine thread runs them one after another.
        /// </summary>
        private void RunOnEngineThread(Action action)
        {
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Log(LogLevel.Error, exception.ToString());
                }
            });
        }
    }
}
