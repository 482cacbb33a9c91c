// Stand-in for DotNetWindowsRegistry, the wrapper over the Windows registry, which is the host's and
// not here. One registry in memory for the process, empty at start, names compared without case;
// CreateSubKey and SetValue let a test fill it.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace DotNetWindowsRegistry
{
    public interface IRegistry
    {
        IRegistryKey OpenBaseKey(RegistryHive hive, RegistryView view);
    }

    public interface IRegistryKey
    {
        IRegistryKey OpenSubKey(string name);

        IRegistryKey CreateSubKey(string name);

        string[] GetSubKeyNames();

        object GetValue(string name);

        void SetValue(string name, object value);
    }

    public class WindowsRegistry : IRegistry
    {
        private static readonly Dictionary<RegistryHive, RegistryKey> Hives = new Dictionary<RegistryHive, RegistryKey>();

        /// <summary>
        /// The view argument is ignored, so 32-bit and 64-bit views share one tree here, unlike the
        /// Windows registry, where the two views of a hive can differ.
        /// </summary>
        public IRegistryKey OpenBaseKey(RegistryHive hive, RegistryView view)
        {
            lock (Hives)
            {
                if (!Hives.TryGetValue(hive, out var key))
                {
                    Hives[hive] = key = new RegistryKey();
                }

                return key;
            }
        }

        /// <summary>Empties the registry of the process.</summary>
        public static void Clear()
        {
            lock (Hives)
            {
                Hives.Clear();
            }
        }

        private sealed class RegistryKey : IRegistryKey
        {
            private readonly Dictionary<string, RegistryKey> _subKeys = new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Keys opened here accept SetValue, unlike Microsoft.Win32's OpenSubKey, which opens
            /// read-only and throws on writes.
            /// </summary>
            public IRegistryKey OpenSubKey(string name) => Walk(name, create: false);

            public IRegistryKey CreateSubKey(string name) => Walk(name, create: true);

            public string[] GetSubKeyNames()
            {
                lock (Hives)
                {
                    return _subKeys.Keys.ToArray();
                }
            }

            public object GetValue(string name)
            {
                lock (Hives)
                {
                    return _values.TryGetValue(name ?? string.Empty, out var value) ? value : null;
                }
            }

            public void SetValue(string name, object value)
            {
                lock (Hives)
                {
                    _values[name ?? string.Empty] = value;
                }
            }

            private RegistryKey Walk(string name, bool create)
            {
                lock (Hives)
                {
                    var key = this;
                    foreach (var part in name.Split('\\', StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!key._subKeys.TryGetValue(part, out var next))
                        {
                            if (!create)
                            {
                                return null;
                            }

                            key._subKeys[part] = next = new RegistryKey();
                        }

                        key = next;
                    }

                    return key;
                }
            }
        }
    }
}
