using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace BrivaTia
{
    /// <summary>
    /// What the setup asks of Windows: folders, rights, running copies and the registered installation.
    /// </summary>
    internal static class Sys
    {
        public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Norderen4";

        // Folders that Norderen must not go into directly, nor be deleted with.
        private static readonly Environment.SpecialFolder[] Reserved =
        {
            Environment.SpecialFolder.Windows, Environment.SpecialFolder.System, Environment.SpecialFolder.SystemX86,
            Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86,
            Environment.SpecialFolder.CommonProgramFiles, Environment.SpecialFolder.UserProfile,
            Environment.SpecialFolder.Desktop, Environment.SpecialFolder.DesktopDirectory,
            Environment.SpecialFolder.CommonDesktopDirectory, Environment.SpecialFolder.MyDocuments,
            Environment.SpecialFolder.CommonDocuments, Environment.SpecialFolder.MyMusic,
            Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyVideos,
            Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.StartMenu,
            Environment.SpecialFolder.Programs, Environment.SpecialFolder.CommonPrograms,
            Environment.SpecialFolder.Startup,
        };

        public static string DefaultDir(Mode mode)
        {
            if (mode == Mode.Machine) return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Norderen 4");
            if (mode == Mode.Portable) return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Norderen 4");
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Norderen 4");
        }

        public static bool IsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        // The running copies of Norderen4.exe from the folder dir.
        public static List<Process> RunningNorderen(string dir)
        {
            List<Process> list = new List<Process>();
            foreach (Process p in Process.GetProcessesByName("Norderen4"))
            {
                // A process whose file cannot be read is not ours to end.
                try { if (string.Equals(Path.GetDirectoryName(p.MainModule.FileName), Path.GetFullPath(dir), StringComparison.OrdinalIgnoreCase)) list.Add(p); }
                catch { }
            }
            return list;
        }

        public static void Kill(List<Process> running)
        {
            foreach (Process p in running)
                try { p.Kill(); p.WaitForExit(5000); } catch { }
        }

        /// <summary>
        /// The folder of the registered installation, read from its uninstall entry (the user's
        /// first, then the computer's), with its mode and version; null when there is none.
        /// </summary>
        public static string Existing(out Mode mode, out string version)
        {
            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
                using (RegistryKey k = root.OpenSubKey(UninstallKey))
                {
                    string dir = k == null ? null : k.GetValue("InstallLocation") as string;
                    if (string.IsNullOrEmpty(dir)) continue;
                    mode = root == Registry.LocalMachine ? Mode.Machine : Mode.User;
                    version = k.GetValue("DisplayVersion") as string;
                    return dir;
                }
            mode = Mode.User;
            version = null;
            return null;
        }

        // Free megabytes on the drive of path; negative when the path is invalid.
        public static long FreeMb(string path)
        {
            try { return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace / (1024 * 1024); }
            catch { return -1; }
        }

        // A drive root or one of the system's and the user's own folders.
        public static bool Forbidden(string dir)
        {
            string d = Path.GetFullPath(dir);
            if (string.Equals(d, Path.GetPathRoot(d), StringComparison.OrdinalIgnoreCase)) return true;
            d = d.TrimEnd(Path.DirectorySeparatorChar);
            List<string> reserved = new List<string> { Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) };
            foreach (Environment.SpecialFolder f in Reserved) reserved.Add(Environment.GetFolderPath(f));
            foreach (string r in reserved)
                if (!string.IsNullOrEmpty(r) && string.Equals(d, r.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // Norderen 4's own data of this user: settings, caches and programs.
        public static string UserHome()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Norderen 4");
        }

        // Norderen's folder of profiles and recordings.
        public static string Documents()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Norderen 4");
        }
    }
}
