using System.Diagnostics;

namespace EmbeddedUI.Services;

/// <summary>
/// Represents a mechanism for wrapping a Windows process object.
/// </summary>
public interface IProcessWrapper
{
    /// <summary>
    /// Gets all processes with the specified name on the local computer.
    /// </summary>
    /// <param name="processName">The friendly name of the process.</param>
    /// <returns>An array of Process components that represent the associated processes.</returns>
    Process[] GetProcessesByName(string processName);
}
