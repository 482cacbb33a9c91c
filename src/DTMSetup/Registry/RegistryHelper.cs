using System;
using DotNetWindowsRegistry;
using Microsoft.Win32;

namespace DTMSetup.Registry
{
    /// <summary>
    /// Reads what an installed DTM library recorded in HKLM\SOFTWARE\DTMLibrary.
    /// </summary>
    public static class RegistryHelper
    {
        private const string LibraryKey = @"SOFTWARE\DTMLibrary";

        /// <summary>
        /// Gets the container folder of the installed library, or an empty string.
        /// </summary>
        public static string GetRegistryContainerPath()
        {
            return GetValue("ContainerPath")?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Gets the LCID of the language the library was installed in, or 0.
        /// </summary>
        public static int GetRegistrySetupLanguage()
        {
            return Convert.ToInt32(GetValue("SetupLanguage") ?? 0);
        }

        /// <summary>
        /// Gets the state of the DTM registry migration, or null.
        /// </summary>
        public static string GetRegistryMigrationState()
        {
            return GetValue("MigrationState")?.ToString();
        }

        /// <summary>
        /// Tells whether the installed library is newer than <paramref name="version"/>.
        /// </summary>
        public static bool NewVersionAlreadyInstalled(Version version)
        {
            return Version.TryParse(GetValue("Version")?.ToString(), out var installed) && installed > version;
        }

        private static object GetValue(string name)
        {
            return new WindowsRegistry()
                .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(LibraryKey)?
                .GetValue(name);
        }
    }
}
