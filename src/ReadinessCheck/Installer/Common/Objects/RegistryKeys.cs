/*
 * Describes registry values to write, each with a name, data, a value kind and an overwrite flag,
 * and groups them in a list built from parallel lists. The list enumerates itself with one shared
 * position, as PropertyList does. WellKnownRegistryPaths holds subkey paths without a hive, so the
 * caller picks the root key.
 */
using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Common.Objects
{
    public class RegistryValue
    {
        public string Name { get; set; }
        public object Data { get; set; }
        public bool Overwrite { get; set; }
        public RegistryValueKind Kind { get; set; }

        /// <summary>
        /// This overload always sets Overwrite to true.
        /// </summary>
        public RegistryValue(string name, object data, RegistryValueKind kind)
        {
            Name = name;
            Data = data;
            Kind = kind;
            Overwrite = true;
        }

        public RegistryValue(string name, object data, RegistryValueKind kind, bool overwrite)
        {
            Name = name;
            Data = data;
            Kind = kind;
            Overwrite = overwrite;
        }
    }

    public class RegistryValueList : IEnumerable, IEnumerator
    {
        private List<RegistryValue> Value { get; set; }

        private int position = -1;

        /// <summary>
        /// names.Count sets the number of entries. data and kinds must be at least as long, or
        /// indexing throws ArgumentOutOfRangeException; extra items in them are ignored.
        /// </summary>
        public RegistryValueList(List<string> names, List<object> data, List<RegistryValueKind> kinds)
        {
            Value = new List<RegistryValue>();
            for (int i = 0; i < names.Count; i++)
            {
                Value.Add(new RegistryValue(names[i], data[i], kinds[i]));
            }
        }
        public RegistryValueList(List<string> names, List<object> data, List<RegistryValueKind> kinds, List<bool> overwrite)
        {
            Value = new List<RegistryValue>();
            for (int i = 0; i < names.Count; i++)
            {
                Value.Add(new RegistryValue(names[i], data[i], kinds[i], overwrite[i]));
            }
        }
        /// <summary>
        /// Resets and returns this instance, so every loop restarts the shared position.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            Reset();
            return this;
        }
        public bool MoveNext()
        {
            position++;
            return (position < Value.Count);
        }
        public void Reset()
        {
            position = -1;
        }
        public object Current
        {
            get
            {
                return Value[position];
            }
        }
    }

    public struct WellKnownRegistryPaths
    {
        /// <summary>
        /// These paths are relative to a hive. The first starts with 'Software' and the others with
        /// uppercase 'SOFTWARE' or 'SYSTEM', which the registry treats alike because key names are
        /// case-insensitive.
        /// </summary>
        public static string REBOOTREQUIRED = @"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired";
        public static string REBOOTPENDING = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";
        public static string SESSIONMANAGER = @"SYSTEM\CurrentControlSet\Control\Session Manager";
        public static string CURRENTVERSION = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
    }
}
