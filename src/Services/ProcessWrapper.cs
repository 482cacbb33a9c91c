/*
 * Forwards process lookups by name to Process.GetProcessesByName behind IProcessWrapper.
 */
using System.Diagnostics;

namespace EmbeddedUI.Services
{
    public class ProcessWrapper : IProcessWrapper
    {
        public Process[] GetProcessesByName(string processName)
        {
            return Process.GetProcessesByName(processName);
        }
    }
}
