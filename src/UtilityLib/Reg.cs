/*
 * Reads and writes values under a per-program key in the current user's registry hive, with the
 * key named from the entry assembly. GetValue opens the key read-only and falls back to the type's
 * default when the key, the value, or a matching type is missing. SetValue creates the key first
 * if needed.
 */
using Microsoft.Win32;
using System.Reflection;

namespace UtilityLib
{
    /// <summary>
    /// Values kept under Software\&lt;product name&gt; of a registry hive.
    /// </summary>
    public class Reg
    {
        public static readonly Reg CurrentUser = new Reg(Registry.CurrentUser);

        private readonly RegistryKey _root;

        private Reg(RegistryKey root)
        {
            _root = root;
        }

        private static string KeyName
        {
            get { return @"Software\" + Assembly.GetEntryAssembly().GetName().Name; }
        }

        public T GetValue<T>(string name)
        {
            using (var key = _root.OpenSubKey(KeyName))
            {
                var value = key == null ? null : key.GetValue(name);
                // A stored value of another type, such as a string read as int, gives default(T)
                // rather than a cast error.
                return value is T ? (T)value : default(T);
            }
        }

        public void SetValue(string name, object value)
        {
            using (var key = _root.CreateSubKey(KeyName))
            {
                key.SetValue(name, value);
            }
        }
    }
}
