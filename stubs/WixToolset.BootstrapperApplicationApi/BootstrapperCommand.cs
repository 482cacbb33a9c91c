// Stand-in for the WiX Burn engine's managed BA API: the command line Burn hands to the BA, built
// here from the process's arguments, as Burn itself does.
using System;
using System.Collections.Generic;

namespace WixToolset.BootstrapperApplicationApi
{
    public interface IBootstrapperCommand
    {
        LaunchAction Action { get; }

        Display Display { get; }

        string CommandLine { get; }

        string BootstrapperWorkingFolder { get; }

        IMbaCommand ParseCommandLine();
    }

    public interface IMbaCommand
    {
        Restart Restart { get; }

        KeyValuePair<string, string>[] Variables { get; }
    }

    public class BootstrapperCommand : IBootstrapperCommand
    {
        private readonly string[] _args;

        public BootstrapperCommand(string[] args, string workingFolder)
        {
            _args = args;
            CommandLine = string.Join(" ", args);
            BootstrapperWorkingFolder = workingFolder;
            Action = LaunchAction.Install;
            Display = Display.Full;

            for (var i = 0; i < args.Length; i++)
            {
                // Only these slash switches are read; Burn also takes the dash forms and short
                // ones such as -q, /s and /l.
                switch (args[i].ToLowerInvariant())
                {
                    case "/install": Action = LaunchAction.Install; break;
                    case "/uninstall": Action = LaunchAction.Uninstall; break;
                    case "/repair": Action = LaunchAction.Repair; break;
                    case "/modify": Action = LaunchAction.Modify; break;
                    case "/layout": Action = LaunchAction.Layout; break;
                    case "/help":
                    case "/?": Action = LaunchAction.Help; break;
                    case "/quiet":
                    case "/silent": Display = Display.None; break;
                    case "/passive": Display = Display.Passive; break;
                    case "/log" when i + 1 < args.Length: LogFile = args[++i]; break;
                }
            }
        }

        public LaunchAction Action { get; }

        public Display Display { get; }

        public string CommandLine { get; }

        public string BootstrapperWorkingFolder { get; }

        /// <summary>The file given with /log, or null.</summary>
        public string LogFile { get; }

        public IMbaCommand ParseCommandLine()
        {
            var restart = Restart.Prompt;
            var variables = new List<KeyValuePair<string, string>>();

            foreach (var arg in _args)
            {
                var separator = arg.IndexOf('=');

                if (string.Equals(arg, "/norestart", StringComparison.OrdinalIgnoreCase))
                {
                    restart = Restart.Never;
                }
                else if (string.Equals(arg, "/forcerestart", StringComparison.OrdinalIgnoreCase))
                {
                    restart = Restart.Always;
                }
                else if (separator > 0 && arg[0] != '/' && arg[0] != '-')
                {
                    variables.Add(new KeyValuePair<string, string>(arg.Substring(0, separator), arg.Substring(separator + 1)));
                }
            }

            return new MbaCommand { Restart = restart, Variables = variables.ToArray() };
        }

        private sealed class MbaCommand : IMbaCommand
        {
            public Restart Restart { get; set; }

            public KeyValuePair<string, string>[] Variables { get; set; }
        }
    }
}
