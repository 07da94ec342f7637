/*
 * Entry point of the setup program: switches are parsed into a case-insensitive map, an optional
 * log is opened, and control takes one of three paths. /uninstall removes an install, /quiet
 * installs without a window, and otherwise the setup wizard opens, optionally preloaded from a
 * JSON options file named by /run. Each path ends in a process exit code. The static log writer is
 * shared by all paths and closed in Main's finally block; the uninstall path closes it early
 * before handing off to a temporary copy of itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace BrivaTia
{
    internal static class Program
    {
        /// <summary>
        /// Stays null unless /log names a file that could be opened, in which case Log writes
        /// nothing; each line is flushed at once so written entries reach the file even if the
        /// process ends abruptly.
        /// </summary>
        private static StreamWriter log;

        internal static void Log(string s) { if (log != null) { log.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + s); log.Flush(); } }

        /// <summary>
        /// Keeps only tokens starting with / or -, strips those leading characters and splits at
        /// the first '=', trimming quotes from the value; a later duplicate overwrites an earlier
        /// one. Example: "/dir=C:\X" gives dir = C:\X and "-quiet" gives quiet = "". Only the exact
        /// lower-case run takes the following token as its value.
        /// </summary>
        private static Dictionary<string, string> Args(string[] args)
        {
            Dictionary<string, string> a = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                string t = args[i];
                if (!t.StartsWith("/") && !t.StartsWith("-")) continue;
                t = t.TrimStart('/', '-');
                int eq = t.IndexOf('=');
                if (eq > 0) a[t.Substring(0, eq)] = t.Substring(eq + 1).Trim('"');
                else if (t == "run" && i + 1 < args.Length) a["run"] = args[++i];
                else a[t] = "";
            }
            return a;
        }

        /// <summary>
        /// A switch that is absent yields the default; a present switch is true unless its value is
        /// "0" or "false". Example: "/desktop" is true and "/desktop=0" is false.
        /// </summary>
        private static bool Flag(Dictionary<string, string> a, string k, bool def)
        {
            string v;
            if (!a.TryGetValue(k, out v)) return def;
            return v != "0" && !v.Equals("false", StringComparison.OrdinalIgnoreCase);
        }

        [STAThread]
        private static int Main(string[] argv)
        {
            Dictionary<string, string> a = Args(argv);
            string lf;
            // Opened in append mode; if opening fails the run goes on without a log.
            if (a.TryGetValue("log", out lf) && lf != "")
                try { log = new StreamWriter(lf, true, Encoding.UTF8); } catch { }
            Log("Start " + Application.ExecutablePath + " " + string.Join(" ", argv));

            try
            {
                // Uninstall is tested first, so "/uninstall /quiet" uninstalls quietly rather than
                // installing.
                if (a.ContainsKey("uninstall")) return Uninstall(a);
                if (a.ContainsKey("quiet"))     return QuietInstall(a);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Options o = null;
                string run;
                // The /run file is read once as JSON options for the wizard and then deleted, with
                // delete errors ignored; without /run the wizard gets null.
                if (a.TryGetValue("run", out run))
                {
                    o = Options.FromJson(File.ReadAllText(run, Encoding.UTF8));
                    try { File.Delete(run); } catch { }
                }
                Application.Run(new SetupForm(o));
                return 0;
            }
            catch (Exception ex)
            {
                // Any unhandled exception is logged, shown only when not quiet, and becomes exit
                // code 1.
                Log("FEHLER " + ex);
                if (!a.ContainsKey("quiet")) MessageBox.Show(ex.Message, Localizer.Translate("title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
            finally { if (log != null) log.Dispose(); }
        }

        /// <summary>
        /// Builds Options from switches and runs the installer without a window; returns 0 on
        /// success, 2 on a SetupException and 3 when a machine install lacks admin rights.
        /// </summary>
        private static int QuietInstall(Dictionary<string, string> a)
        {
            Options o = new Options();
            string v;
            // The mode is picked by its first letter: m gives Machine, p gives Portable, anything
            // else User; without /mode the Options default stays.
            if (a.TryGetValue("mode", out v) && v != "") o.Mode = v.StartsWith("m", StringComparison.OrdinalIgnoreCase) ? Mode.Machine : v.StartsWith("p", StringComparison.OrdinalIgnoreCase) ? Mode.Portable : Mode.User;
            // Mode must be set before this line, because the default folder depends on it; a
            // relative /dir is resolved against the current directory.
            if (a.TryGetValue("dir", out v) && v != "") o.Dir = Path.GetFullPath(v); else o.Dir = Sys.DefaultDir(o.Mode);
            if (a.TryGetValue("zip", out v) && v != "") o.Zip = Path.GetFullPath(v);
            // Only overrides the Options default when the switch is present.
            if (a.ContainsKey("screenreader")) o.ScreenReader = Flag(a, "screenreader", true);
            // Portable installs get no start menu entry, desktop link or autostart whatever the
            // switches say; autostart is off unless asked for.
            o.StartMenu  = o.Mode != Mode.Portable && Flag(a, "startmenu", true);
            o.Desktop    = o.Mode != Mode.Portable && Flag(a, "desktop", true);
            o.Autostart  = o.Mode != Mode.Portable && Flag(a, "autostart", false);
            if (a.TryGetValue("programs", out v) && v != "")
            {
                // Names are matched case-insensitively against the catalog, unknown names are
                // ignored and the resulting order follows the catalog.
                HashSet<string> wanted = new HashSet<string>(v.Split(','), StringComparer.OrdinalIgnoreCase);
                foreach (Prog p in Catalog.Programs())
                    if (wanted.Contains(p.Name)) o.Programs.Add(p);
            }

            // Quiet mode does not try to elevate; it logs and exits with 3.
            if (o.Mode == Mode.Machine && !Sys.IsAdmin()) { Log(Localizer.Translate("elevate_failed")); return 3; }

            // Programs running from the target folder are ended without asking.
            List<Process> running = Sys.RunningNorderen(o.Dir);
            if (running.Count > 0) Sys.Kill(running);

            Installer inst = new Installer();
            // Only the message text is logged; the percentage is dropped.
            inst.Progress = delegate (string t, int p) { Log(t); };
            try { inst.Run(o); }
            catch (SetupException ex) { Log("FEHLER " + ex.Message); return 2; }
            // Programs that failed individually are logged but still give exit code 0.
            if (inst.Failed.Count > 0) Log("Programme fehlgeschlagen: " + string.Join(", ", inst.Failed.ToArray()));
            Log("OK " + o.Dir);
            return 0;
        }

        /// <summary>
        /// Returns 0 on success or hand-off, 3 when elevation fails, 4 with nothing to remove, 5
        /// for a portable folder and 6 when quiet removal left items behind.
        /// </summary>
        private static int Uninstall(Dictionary<string, string> a)
        {
            Mode mode;
            string dir = Sys.Existing(out mode, out _);
            string d;
            // An explicit /dir overrides the folder found on the system.
            if (!a.TryGetValue("dir", out d) || d == "") d = dir;
            bool quiet = a.ContainsKey("quiet");
            // Counts as a machine install only when the detected install is a machine one and the
            // target folder is that same folder after normalising.
            bool machine = mode == Mode.Machine && dir != null && string.Equals(Path.GetFullPath(dir), Path.GetFullPath(d ?? ""), StringComparison.OrdinalIgnoreCase);

            if (string.IsNullOrEmpty(d))
            {
                if (!quiet) MessageBox.Show(Localizer.Translate("u_none"), Localizer.Translate("u_title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                Log(Localizer.Translate("u_none"));
                return 4;
            }
            // Normalised with the trailing backslash removed, which the prefix check on the
            // executable path and the forwarded arguments rely on.
            d = Path.GetFullPath(d).TrimEnd('\\');

            // A folder holding portable.txt is not uninstalled here; it returns 5.
            if (File.Exists(Path.Combine(d, "portable.txt")))
            {
                if (!quiet) MessageBox.Show(Localizer.Translate("u_portable"), Localizer.Translate("u_title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return 5;
            }

            // The elevated copy receives only the folder and the quiet flag; this process returns
            // 0 at once and the elevated one does the work, while a refused prompt throws and
            // gives 3.
            if (machine && !Sys.IsAdmin())
            {
                ProcessStartInfo psi = new ProcessStartInfo(Application.ExecutablePath,
                    "/uninstall \"/dir=" + d + "\"" + (quiet ? " /quiet" : ""))
                { Verb = "runas", UseShellExecute = true };
                try { Process.Start(psi); return 0; }
                catch { if (!quiet) MessageBox.Show(Localizer.Translate("elevate_failed"), Localizer.Translate("u_title")); return 3; }
            }

            // Wenn wir selbst aus dem zu loeschenden Ordner laufen, kopieren wir uns heraus
            string self = Path.GetFullPath(Application.ExecutablePath);
            // Path.GetFullPath with TrimEnd('\\') already normalised d, so appending a separator
            // keeps a sibling folder sharing the prefix from matching.
            if (self.StartsWith(d + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                // A copy in the temp folder with a unique name can keep running while the install
                // folder is deleted.
                string tmp = Path.Combine(Path.GetTempPath(), "NorderenUninstall-" + Guid.NewGuid().ToString("N") + ".exe");
                // Closing the log first lets the copy, which gets /log forwarded, append to the
                // same file.
                if (log != null) { log.Dispose(); log = null; }
                File.Copy(self, tmp, true);
                // Example: "/dir=C:\App\" is forwarded as "/dir=C:\App\\" in quotes, which the
                // copy's command line parser reads back as C:\App\.
                List<string> args = new List<string>();
                // Every parsed argument is forwarded, wrapped in quotes so paths with spaces
                // survive; flags without a value are passed bare. Trailing backslashes are doubled,
                // so that they do not escape the closing quote.
                foreach (KeyValuePair<string, string> kv in a)
                    args.Add("\"/" + kv.Key + (kv.Value != "" ? "=" + kv.Value + new string('\\', kv.Value.Length - kv.Value.TrimEnd('\\').Length) : "") + "\"");
                // The normalised folder is passed when none was given, so the copy does not depend
                // on detecting the install again.
                if (!a.ContainsKey("dir")) args.Add("\"/dir=" + d + "\"");
                // /cleanup makes the copy delete its own file at the end, and /parent names this
                // process for it to wait on; this process exits with 0 without waiting.
                args.Add("/cleanup");
                args.Add("/parent=" + Process.GetCurrentProcess().Id);
                Process.Start(new ProcessStartInfo(tmp, string.Join(" ", args.ToArray())) { UseShellExecute = false });
                return 0;
            }

            // Ursprungsprozess direkt nach dem Start abwarten
            string ppid;
            if (a.TryGetValue("parent", out ppid))
            {
                // Waits up to 15 seconds so the original process lets go of its executable in the
                // folder; an already ended or unknown process id is ignored.
                try { Process.GetProcessById(int.Parse(ppid)).WaitForExit(15000); } catch { }
                Log("Ursprung beendet, entferne " + d);
            }

            int rc = 0;
            if (quiet)
            {
                string rem;
                a.TryGetValue("remove", out rem);
                // /remove holds a comma list whose known items are cache, programs, settings and
                // documents; without it none of these extras are removed.
                HashSet<string> actions = new HashSet<string>((rem ?? "").Split(','), StringComparer.OrdinalIgnoreCase);
                List<Process> running = Sys.RunningNorderen(d);
                if (running.Count > 0) Sys.Kill(running);
                Uninstaller u = new Uninstaller();
                u.Run(d, machine, actions.Contains("cache"), actions.Contains("programs"), actions.Contains("settings"), actions.Contains("documents"));
                foreach (string p in u.Problems) Log("nicht entfernt: " + p);
                // Any item left behind turns the exit code into 6.
                rc = u.Problems.Count == 0 ? 0 : 6;
                Log("OK deinstalliert " + d);
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // In the window path the exit code stays 0 whatever the form reports.
                Application.Run(new UninstallForm(d, machine));
            }

            if (a.ContainsKey("cleanup"))
            {
                try
                {
                    // A running executable cannot delete itself, so a hidden cmd waits about two
                    // seconds with three loopback pings, then deletes this temporary copy.
                    Process.Start(new ProcessStartInfo("cmd.exe", "/c ping -n 3 127.0.0.1 >NUL & del /q \"" + self + "\"") { CreateNoWindow = true, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden });
                }
                catch { }
            }
            return rc;
        }
    }
}
