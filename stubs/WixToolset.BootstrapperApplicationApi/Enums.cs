// Stand-in for the WiX Burn engine's managed BA API (WixToolset.BootstrapperApplicationApi), which no
// registry here serves: the enums, with the members the setup reads or sets.
namespace WixToolset.BootstrapperApplicationApi
{
    public enum LaunchAction
    {
        Unknown,
        Help,
        Layout,
        Uninstall,
        Install,
        Modify,
        Repair,
        UpdateReplace,
    }

    public enum Display
    {
        Unknown,
        None,
        Passive,
        Full,
    }

    public enum Restart
    {
        Unknown,
        Never,
        Prompt,
        Always,
    }

    public enum FeatureState
    {
        Unknown,
        Absent,
        Local,
    }

    public enum InstallMessage
    {
        ActionStart,
        ActionData,
    }

    public enum Result
    {
        None,
        Ok,
        Cancel,
    }

    public enum ApplyRestart
    {
        None,
        RestartRequired,
    }

    public enum LogLevel
    {
        None,
        Standard,
        Verbose,
        Debug,
        Error,
    }

    public enum BOOTSTRAPPER_SHUTDOWN_ACTION
    {
        BOOTSTRAPPER_SHUTDOWN_ACTION_NONE,
        BOOTSTRAPPER_SHUTDOWN_ACTION_RESTART,
    }
}
