// Stand-in for the Windows Update Agent COM type library (WUApiLib): Windows Update is the host's
// and not here. Only the member the setup reads; a reboot is pending only when a test says so.
namespace WUApiLib
{
    public class SystemInformation
    {
        public bool RebootRequired { get; set; }
    }
}
