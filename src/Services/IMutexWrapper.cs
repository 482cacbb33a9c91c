using System;
using System.Security.AccessControl;
using System.Threading;

namespace EmbeddedUI.Services;

/// <summary>
/// Represents a mechanism for wrapping a system mutex object.
/// </summary>
public interface IMutexWrapper
{
    /// <summary>
    /// Opens a Mutex object that represents the specified named synchronization event, if the named mutex exists.
    /// </summary>
    /// <param name="name">The name. This can be up to MAX_PATH characters in length, and may not include the backslash character</param>
    /// <param name="rights">A bitwise combination of the enumeration values that represent the desired security access.</param>
    /// <returns>An object that represents the named system mutex.</returns>
    /// <exception cref="System.Threading.WaitHandleCannotBeOpenedException">The named mutex does not exist</exception>
    /// <exception cref="System.IO.IOException">A Win32 error occurred</exception>
    /// <exception cref="System.UnauthorizedAccessException">The specified rights are incorrect for the specified named system mutex.</exception>
    Mutex OpenExisting(string name, MutexRights rights);
}
