/*
 * Writes and removes the registry entries AutoCAD uses to demand-load this assembly: an
 * application key under the product root with description, load flags, loader path, a managed
 * marker and the command and group names.
 */
using System.Collections.Generic;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;

namespace meldaNix.ToolMain
{
    /// <summary>Einträge für das automatische Laden durch AutoCAD (Demand Loading) im Produktschlüssel.</summary>
    public static class RegistryUpdate
    {
        private static string ApplicationsKey
        {
            // A relative path; the hive is chosen by the caller.
            get { return HostApplicationServices.Current.RegistryProductRootKey + "\\Applications"; }
        }

        private static string AppName
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        public static void CreateDemandLoadingEntries(string _appName, string _path, List<string> _globalCommands, List<string> _localCommands,
            List<string> _groups, int _flags, bool _currentUser)
        {
            // An empty name falls back to the assembly name, and a path of exactly ".dll" to the
            // assembly's location.
            if (_appName == "") _appName = AppName;
            if (_path == ".dll") _path = Assembly.GetExecutingAssembly().Location;
            RegistryKey _root = _currentUser ? Registry.CurrentUser : Registry.LocalMachine;
            using (RegistryKey _app = _root.CreateSubKey(ApplicationsKey + "\\" + _appName))
            {
                _app.SetValue("DESCRIPTION", _appName, RegistryValueKind.String);
                _app.SetValue("LOADCTRLS", _flags, RegistryValueKind.DWord);
                _app.SetValue("LOADER", _path, RegistryValueKind.String);
                // Marks the loader as a .NET assembly.
                _app.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                using (RegistryKey _cmds = _app.CreateSubKey("Commands"))
                {
                    // Each global command name maps to the local name at the same index, or to
                    // itself when the local list is shorter.
                    for (int i = 0; i < _globalCommands.Count; i++)
                        _cmds.SetValue(_globalCommands[i], i < _localCommands.Count ? _localCommands[i] : _globalCommands[i], RegistryValueKind.String);
                }
                using (RegistryKey _grps = _app.CreateSubKey("Groups"))
                {
                    foreach (string _grp in _groups) _grps.SetValue(_grp, _grp, RegistryValueKind.String);
                }
            }
        }

        public static void UnregisterForDemandLoading()
        {
            // Only the current-user hive is searched; the key is opened writable so the subtree
            // can be deleted, and the application key is opened just to test that it exists.
            using (RegistryKey _apps = Registry.CurrentUser.OpenSubKey(ApplicationsKey, true))
            {
                using (RegistryKey _app = _apps != null ? _apps.OpenSubKey(AppName) : null)
                    if (_app != null) { _app.Close(); _apps.DeleteSubKeyTree(AppName); }
            }
        }
    }
}
