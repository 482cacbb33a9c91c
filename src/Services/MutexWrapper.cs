using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;
using System.Threading;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Returns a <see cref="Mutex"/> for testability.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class MutexWrapper : IMutexWrapper
    {
        /// <summary>
        /// Opens an existing <see cref="Mutex"/> instance.
        /// </summary>
        public Mutex OpenExisting(string name, MutexRights rights)
        {
            // Throws if no mutex with this name exists or access to it is denied.
            return MutexAcl.OpenExisting(name, rights);
        }
    }
}
