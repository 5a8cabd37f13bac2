// Stand-in for the Windows Script Host interop library (IWshRuntimeLibrary), which no package
// registry serves: passes each call on by late binding to the WScript.Shell object, so Save writes
// the real .lnk. Where there is no such object, the call throws.
using System;
using System.Reflection;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        private readonly object _shell;

        public WshShell()
        {
            var type = Type.GetTypeFromProgID("WScript.Shell")
                       ?? throw new PlatformNotSupportedException("WScript.Shell is not available");
            _shell = Activator.CreateInstance(type);
        }

        public object CreateShortcut(string pathLink) => new WshShortcut(Invoke(_shell, "CreateShortcut", BindingFlags.InvokeMethod, pathLink));

        internal static object Invoke(object target, string name, BindingFlags flags, params object[] args) =>
            target.GetType().InvokeMember(name, flags, null, target, args);
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly object _shortcut;

        public WshShortcut(object shortcut)
        {
            _shortcut = shortcut;
        }

        public string Description
        {
            get => (string)WshShell.Invoke(_shortcut, nameof(Description), BindingFlags.GetProperty);
            set => WshShell.Invoke(_shortcut, nameof(Description), BindingFlags.SetProperty, value);
        }

        public string WorkingDirectory
        {
            get => (string)WshShell.Invoke(_shortcut, nameof(WorkingDirectory), BindingFlags.GetProperty);
            set => WshShell.Invoke(_shortcut, nameof(WorkingDirectory), BindingFlags.SetProperty, value);
        }

        public string TargetPath
        {
            get => (string)WshShell.Invoke(_shortcut, nameof(TargetPath), BindingFlags.GetProperty);
            set => WshShell.Invoke(_shortcut, nameof(TargetPath), BindingFlags.SetProperty, value);
        }

        public void Save() => WshShell.Invoke(_shortcut, nameof(Save), BindingFlags.InvokeMethod);
    }
}
