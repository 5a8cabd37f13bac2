// Stand-in for the SystemWrapper/SystemInterface registry wrappers, which no package registry
// serves: each call is passed on to Microsoft.Win32.Registry's keys.
using System;
using Microsoft.Win32;

namespace SystemInterface.Microsoft.Win32
{
    public interface IRegistryKey : IDisposable
    {
        IRegistryKey CreateSubKey(string subkey);
        IRegistryKey OpenSubKey(string name);
        IRegistryKey OpenSubKey(string name, bool writable);
        object GetValue(string name);
        void SetValue(string name, object value);
        void DeleteSubKey(string subkey);
        void DeleteSubKey(string subkey, bool throwOnMissingSubKey);
        void DeleteSubKeyTree(string subkey);
        string[] GetSubKeyNames();
    }
}

namespace SystemWrapper.Microsoft.Win32
{
    using SystemInterface.Microsoft.Win32;

    public class RegistryWrap
    {
        public IRegistryKey LocalMachine => new RegistryKeyWrap(Registry.LocalMachine);
        public IRegistryKey ClassesRoot => new RegistryKeyWrap(Registry.ClassesRoot);
    }

    public class RegistryKeyWrap : IRegistryKey
    {
        private readonly RegistryKey _key;

        public RegistryKeyWrap(RegistryKey key)
        {
            _key = key;
        }

        private static IRegistryKey Wrap(RegistryKey key) => key == null ? null : new RegistryKeyWrap(key);

        public IRegistryKey CreateSubKey(string subkey) => Wrap(_key.CreateSubKey(subkey));
        public IRegistryKey OpenSubKey(string name) => Wrap(_key.OpenSubKey(name));
        public IRegistryKey OpenSubKey(string name, bool writable) => Wrap(_key.OpenSubKey(name, writable));
        public object GetValue(string name) => _key.GetValue(name);
        public void SetValue(string name, object value) => _key.SetValue(name, value);
        public void DeleteSubKey(string subkey) => _key.DeleteSubKey(subkey);
        public void DeleteSubKey(string subkey, bool throwOnMissingSubKey) => _key.DeleteSubKey(subkey, throwOnMissingSubKey);
        public void DeleteSubKeyTree(string subkey) => _key.DeleteSubKeyTree(subkey);
        public string[] GetSubKeyNames() => _key.GetSubKeyNames();
        public void Dispose() => _key.Dispose();
    }
}
