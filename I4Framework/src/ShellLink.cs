using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace I4Framework
{
    /// <summary>A Windows shortcut (.lnk) written through the shell's ShellLink COM object.</summary>
    public class ShellLink
    {
        public enum LinkDisplayMode
        {
            edmNormal = 1
        }

        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class CShellLink
        {
        }

        // Every method of IShellLinkW in vtable order; only the setters are called.
        [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int max, IntPtr findData, uint flags);
            void GetIDList(out IntPtr idList);
            void SetIDList(IntPtr idList);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int max);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string name);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder dir, int max);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string dir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder args, int max);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string args);
            void GetHotkey(out short hotkey);
            void SetHotkey(short hotkey);
            void GetShowCmd(out int showCmd);
            void SetShowCmd(int showCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder path, int max, out int icon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string path, int icon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string path, uint reserved);
            void Resolve(IntPtr hwnd, uint flags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string file);
        }

        public string Target { get; set; }

        public string WorkingDirectory { get; set; }

        public LinkDisplayMode DisplayMode { get; set; } = LinkDisplayMode.edmNormal;

        public string IconPath { get; set; }

        public void Save(string linkFile)
        {
            object link = new CShellLink();
            try
            {
                IShellLinkW shellLink = (IShellLinkW)link;
                shellLink.SetPath(Target ?? "");
                shellLink.SetWorkingDirectory(WorkingDirectory ?? "");
                shellLink.SetShowCmd((int)DisplayMode);
                if (!string.IsNullOrEmpty(IconPath))
                    shellLink.SetIconLocation(IconPath, 0);
                ((IPersistFile)link).Save(linkFile, true);
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }
    }
}
