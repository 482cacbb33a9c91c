using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Runtime.InteropServices;

namespace EmbeddedUI.Services
{
    /// <summary>
    /// Redirect console to the console window of the parent process.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class WizardConsole : IDisposable
    {
        /// <summary>
        /// Returns nonzero on success.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();

        public WizardConsole()
        {
            // Attachment is tried once, when the object is built. IsAttached shows whether console
            // output can reach the caller.
            IsAttached = AttachConsole();
        }

        /// <summary>
        /// Returns if a console was attached or not.
        /// </summary>
        public bool IsAttached { get; }

        /// <summary>
        /// Dispose the console and release it.
        /// </summary>
        public void Dispose()
        {
            // Runs even when attaching failed.
            FreeConsole();
        }

        /// <summary>
        /// Attaches to the caller's parent Console.
        /// </summary>
        /// <returns>True if successsful, else false.</returns>
        /// <remarks>
        /// The AttachConsole(-1) will attach to console of the current process. This
        /// fails if the current process is the root process of the console.
        /// So we must search the process tree to find the first parent process with
        /// an console, which is often the `cmd.exe` console window.
        /// </remarks>
        private static bool AttachConsole()
        {
            // Goes up two levels, to the grandparent of this process, and assumes that process
            // owns the console.
            int pid = GetParentProcessId(GetParentProcessId(Process.GetCurrentProcess().Id));
            return AttachConsole(pid) != 0;
        }

        /// <summary>
        /// Get Parent Process id.
        /// </summary>
        /// <param name="pid">Process id.</param>
        private static int GetParentProcessId(int pid)
        {
            string query = $"SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {pid}";
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            using var collection = searcher.Get();
            using var results = collection.GetEnumerator();
            // A process that has already exited has no row: its parent is taken as 0, the idle
            // process, which has no console to attach to.
            if (!results.MoveNext())
            {
                return 0;
            }

            // WMI returns ParentProcessId as uint, so it is unboxed as uint before converting to
            // int.
            return (int)(uint)results.Current["ParentProcessId"];
        }
    }
}
