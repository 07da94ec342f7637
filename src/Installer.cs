using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using Microsoft.VisualBasic;
using Microsoft.Win32;

namespace BrivaTia
{
    /// <summary>
    /// Installs Norderen 4 with the answers of one Options. Run reports each step through
    /// Progress and stops with a SetupException whose message is meant for the user.
    /// </summary>
    internal class Installer
    {
        // The room Norderen needs, as the folder page tells the user.
        public const long NeedMb = 450;

        // The step's text and its percent; a negative percent has no known end.
        public Action<string, int> Progress;
        // Titles of the chosen programs that could not be downloaded.
        public List<string> Failed = new List<string>();
        // The Norderen version being installed, "" until known.
        public string Version = "";

        private void Report(string text, int pct) { if (Progress != null) Progress(text, pct); }

        public void Run(Options o)
        {
            Report(Localizer.Translate("p_info"), -1);
            Dictionary<string, object> release = o.Zip == null ? Latest() : null;
            long free = Sys.FreeMb(o.Dir);
            if (free >= 0 && free < NeedMb) throw new SetupException(Localizer.Translate("err_space", NeedMb, free));
            string zip = o.Zip ?? Download(release);
            try { Unpack(zip, o.Dir); }
            finally { if (o.Zip == null) File.Delete(zip); }

            // A portable copy keeps all of Norderen's data in its own folder.
            string home = o.Mode == Mode.Portable ? o.Dir : Sys.UserHome();
            try
            {
                if (o.Mode == Mode.Portable) File.WriteAllText(Path.Combine(o.Dir, "portable.txt"), "");
                if (o.ScreenReader != null) ScreenReader(home, o.ScreenReader.Value);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new SetupException(Localizer.Translate("err_write", home, ex.Message));
            }
            foreach (Prog p in o.Programs) DownloadProgram(p, Path.Combine(home, "programs", p.Name));
            if (o.Mode != Mode.Portable) Links(o);
            Report(Localizer.Translate("p_done"), 100);
        }

        // The latest Norderen 4 for Windows on the update server.
        private Dictionary<string, object> Latest()
        {
            Dictionary<string, object> release;
            try { new JavaScriptSerializer().Deserialize<Dictionary<string, Dictionary<string, object>>>(Catalog.Fetch("norderen4/latest.json")).TryGetValue("windows", out release); }
            catch (WebException ex) { throw new SetupException(Localizer.Translate("err_net", ex.Message)); }
            if (release == null) throw new SetupException(Localizer.Translate("err_unavailable"));
            Version = (string)release["Version"];
            return release;
        }

        // Downloads the release into a temporary file and checks its SHA-256.
        private string Download(Dictionary<string, object> release)
        {
            string zip = Path.Combine(Path.GetTempPath(), "Norderen4-" + Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                Download((string)release["Url"], zip, Convert.ToInt64(release["Size"]),
                    pct => Report(Localizer.Translate("p_download", Version, pct), pct));
                Report(Localizer.Translate("p_verify"), -1);
                if (!string.Equals(Sha256(zip), (string)release["Sha256"], StringComparison.OrdinalIgnoreCase))
                    throw new SetupException(Localizer.Translate("err_sum"));
                return zip;
            }
            catch (Exception ex)
            {
                File.Delete(zip);
                if (ex is WebException) throw new SetupException(Localizer.Translate("err_net", ex.Message));
                throw;
            }
        }

        private static void Download(string url, string file, long size, Action<int> pct)
        {
            using (WebResponse res = WebRequest.Create(Catalog.Address(url)).GetResponse())
            using (Stream s = res.GetResponseStream())
            using (FileStream f = File.Create(file))
            {
                byte[] buf = new byte[81920];
                long done = 0;
                int n, last = -1;
                while ((n = s.Read(buf, 0, buf.Length)) > 0)
                {
                    f.Write(buf, 0, n);
                    done += n;
                    int p = size > 0 ? (int)(done * 100 / size) : -1;
                    if (pct != null && p != last) pct(last = p);
                }
            }
        }

        private static string Sha256(string file)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream f = File.OpenRead(file))
                return BitConverter.ToString(sha.ComputeHash(f)).Replace("-", "");
        }

        // Unpacks the package over dir; files that are not in the package, the user's data among them, stay.
        private void Unpack(string zip, string dir)
        {
            ZipArchive a;
            try { a = ZipFile.OpenRead(zip); }
            catch (InvalidDataException) { throw new SetupException(Localizer.Translate("err_noexe")); }
            using (a)
            {
                if (!a.Entries.Any(e => string.Equals(e.FullName, "Norderen4.exe", StringComparison.OrdinalIgnoreCase)))
                    throw new SetupException(Localizer.Translate("err_noexe"));
                try
                {
                    Directory.CreateDirectory(dir);
                    for (int i = 0; i < a.Entries.Count; i++)
                    {
                        string target = Path.Combine(dir, a.Entries[i].FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (a.Entries[i].Name != "") a.Entries[i].ExtractToFile(target, true);
                        int pct = (i + 1) * 100 / a.Entries.Count;
                        Report(Localizer.Translate("p_extract", pct), pct);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    throw new SetupException(Localizer.Translate("err_write", dir, ex.Message));
                }
            }
        }

        // Norderen reads the screen reader mode from its settings file at its first start; other settings stay.
        private static void ScreenReader(string home, bool on)
        {
            string file = Path.Combine(home, "settings.json");
            JavaScriptSerializer json = new JavaScriptSerializer();
            Dictionary<string, object> settings = File.Exists(file)
                ? json.Deserialize<Dictionary<string, object>>(File.ReadAllText(file))
                : new Dictionary<string, object>();
            settings["screenreader"] = on;
            Directory.CreateDirectory(home);
            File.WriteAllText(file, json.Serialize(settings));
        }

        // Shortcuts, autostart, a copy of this setup and the uninstall entry that runs it; the
        // uninstaller and the next setup run find the installation by them.
        private void Links(Options o)
        {
            Report(Localizer.Translate("p_links"), -1);
            bool machine = o.Mode == Mode.Machine;
            string exe = Path.Combine(o.Dir, "Norderen4.exe");
            string menu = o.StartMenu ? Shortcut(machine ? Environment.SpecialFolder.CommonPrograms : Environment.SpecialFolder.Programs, exe, o.Dir) : "";
            string desktop = o.Desktop ? Shortcut(machine ? Environment.SpecialFolder.CommonDesktopDirectory : Environment.SpecialFolder.DesktopDirectory, exe, o.Dir) : "";
            if (o.Autostart)
                using (RegistryKey run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                    run.SetValue("Norderen4", "\"" + exe + "\"");
            string self = typeof(Installer).Assembly.Location;
            string setup = Path.Combine(o.Dir, Path.GetFileName(self));
            if (!string.Equals(Path.GetFullPath(self), setup, StringComparison.OrdinalIgnoreCase)) File.Copy(self, setup, true);
            using (RegistryKey k = (machine ? Registry.LocalMachine : Registry.CurrentUser).CreateSubKey(Sys.UninstallKey))
            {
                k.SetValue("DisplayName", "Norderen 4");
                k.SetValue("DisplayVersion", Version);
                k.SetValue("InstallLocation", o.Dir);
                k.SetValue("UninstallString", "\"" + setup + "\" /uninstall");
                k.SetValue("NorderenStartMenu", menu);
                k.SetValue("NorderenDesktop", desktop);
            }
        }

        // "Norderen 4.lnk" in the folder, made through Windows Script Host; "" where the system has no such folder.
        private static string Shortcut(Environment.SpecialFolder folder, string exe, string workingDir)
        {
            string dir = Environment.GetFolderPath(folder);
            if (dir == "") return "";
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "Norderen 4.lnk");
            dynamic shell = Interaction.CreateObject("WScript.Shell");
            dynamic link = shell.CreateShortcut(path);
            link.TargetPath = exe;
            link.WorkingDirectory = workingDir;
            link.Save();
            return path;
        }

        // Downloads one chosen program into its folder; one that fails goes into Failed.
        private void DownloadProgram(Prog p, string dir)
        {
            Report(Localizer.Translate("p_prog", p.Title), -1);
            string file = null;
            try
            {
                file = Path.Combine(dir, Path.GetFileName(Catalog.Address(p.Url).LocalPath));
                Directory.CreateDirectory(dir);
                Download(p.Url, file, p.Size, null);
                if (!string.Equals(Sha256(file), p.Sha256, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException(p.Url);
            }
            catch (Exception)
            {
                Failed.Add(p.Title);
                try { File.Delete(file); } catch { }
            }
        }
    }
}
