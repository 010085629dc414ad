// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary, "Windows Script Host Object Model").
// The Windows shell is the host OS and is not rebuilt here: this plain stand-in resolves the special folders
// through the framework and keeps the shortcut's fields; Save writes no .lnk file.
using System;
using System.Collections.Generic;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string FullName { get; }
        void Save();
    }

    public class IWshCollection
    {
        private static readonly Dictionary<string, Environment.SpecialFolder> folders = new Dictionary<string, Environment.SpecialFolder>(StringComparer.OrdinalIgnoreCase)
        {
            { "Desktop", Environment.SpecialFolder.DesktopDirectory },
            { "AllUsersDesktop", Environment.SpecialFolder.CommonDesktopDirectory },
            { "MyDocuments", Environment.SpecialFolder.MyDocuments },
            { "Programs", Environment.SpecialFolder.Programs },
            { "StartMenu", Environment.SpecialFolder.StartMenu },
            { "Startup", Environment.SpecialFolder.Startup },
        };

        public object Item(ref object index)
        {
            Environment.SpecialFolder folder;
            return folders.TryGetValue(Convert.ToString(index), out folder) ? Environment.GetFolderPath(folder) : string.Empty;
        }
    }

    public class WshShell
    {
        public IWshCollection SpecialFolders { get; } = new IWshCollection();

        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            public WshShortcut(string fullName) { FullName = fullName; }
            public string Description { get; set; }
            public string TargetPath { get; set; }
            public string FullName { get; }
            public void Save() { }
        }
    }
}
