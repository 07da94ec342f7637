/*
 * Tests removal of an installation made by a quiet install with autostart, done three ways:
 * through UninstallForm, through quiet /uninstall runs of Env.Main, and through the installed
 * BrivaTia.exe started under mono. Installed prepares that installation plus cache, program and
 * chess folders and a settings.json under Sys.UserHome. AssertRemoved checks that the folder,
 * desktop shortcut, autostart value and registered installation are gone with the cache and
 * program folders, while settings.json stays. Other tests cover exit codes, whole-folder removal
 * of settings and documents, and an autostart entry that belongs to another folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BrivaTia;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class UninstallTests
    {
        /// <summary>
        /// This is the per-user Windows autostart key, and its Norderen4 value is what these tests
        /// expect install to add and uninstall to drop.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        // A quiet installation with autostart into a new folder, and some cache, programs and settings of Norderen's.
        private static string Installed()
        {
            string dir = Path.Combine(Env.Fresh(), "N4");
            // /autostart makes setup write the Run value that AssertRemoved later expects to be
            // gone.
            Assert.Equal(0, Env.Main("/quiet", "/dir=" + dir, "/autostart"));
            foreach (string d in new[] { "rendercache", Path.Combine("programs", "chess"), "chess" })
                Directory.CreateDirectory(Path.Combine(Sys.UserHome(), d));
            File.WriteAllText(Path.Combine(Sys.UserHome(), "settings.json"), "{}");
            return dir;
        }

        private static void AssertRemoved(string dir)
        {
            Mode mode;
            string version;
            Assert.False(Directory.Exists(dir));
            Assert.False(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Norderen 4.lnk")));
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey)) Assert.Null(run.GetValue("Norderen4"));
            // Sys.Existing must find no registered installation of any mode.
            Assert.Null(Sys.Existing(out mode, out version));
            Assert.False(Directory.Exists(Path.Combine(Sys.UserHome(), "rendercache")));
            Assert.False(Directory.Exists(Path.Combine(Sys.UserHome(), "programs")));
            Assert.False(Directory.Exists(Path.Combine(Sys.UserHome(), "chess")));
            // settings.json survives because neither caller of AssertRemoved asks for settings to
            // be removed.
            Assert.True(File.Exists(Path.Combine(Sys.UserHome(), "settings.json")));
        }

        [Fact]
        public void UninstallWindowRemovesTheInstallationAndTheChosenData()
        {
            string dir = Installed();
            Env.Drive(() => Application.Run(new UninstallForm(dir, false)),
                f =>
                {
                    // The settings checkbox text includes the user home folder, so the expected
                    // text is built with that argument.
                    CheckBox settings = Env.Find<CheckBox>(f, x => x.Text == Localizer.Translate("u_settings", Sys.UserHome()));
                    CheckBox progs = Env.Find<CheckBox>(f, x => x.Text == Localizer.Translate("u_progs"));
                    // Checking settings must force programs on and lock it; after settings is
                    // unchecked again, AssertRemoved still expects the program folders removed.
                    settings.Checked = true;
                    Assert.True(progs.Checked && !progs.Enabled);
                    settings.Checked = false;
                    return Env.Click(f, "u_go");
                },
                f => Env.Answer(f, DialogResult.Yes),
                f => Env.Explain(f) == Localizer.Translate("u_done"));
            AssertRemoved(dir);
        }

        [Fact]
        public void QuietUninstallRemovesTheRegisteredInstallationAndTheChosenData()
        {
            string dir = Installed();
            // Without /dir, the uninstall finds the registered installation by itself.
            Assert.Equal(0, Env.Main("/uninstall", "/quiet", "/remove=cache,programs"));
            AssertRemoved(dir);

            // The installed setup, run from its folder, goes on from a copy outside it; a folder
            // given with a trailing backslash reaches the copy whole.
            dir = Installed();
            string log = dir + ".log";
            // The C# literal ends the folder with two backslashes before the closing quote, which
            // the command-line rules turn into one trailing backslash followed by the end of the
            // argument.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "BrivaTia.exe") + "\" /uninstall /quiet \"/dir=" + dir + "\\\\\" /remove=cache,programs \"/log=" + log + "\"")
            { UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                // The process can exit before the removal has finished, so its exit code is
                // checked first and the log is polled afterwards.
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
            // Polls the log up to 300 times at 100 ms, about 30 seconds, for the line reporting
            // this folder as uninstalled.
            for (int i = 0; i < 300 && !File.ReadAllText(log).Contains(" OK deinstalliert " + dir); i++) Thread.Sleep(100);
            Assert.False(Directory.Exists(dir));
            Assert.False(Directory.Exists(Path.Combine(Sys.UserHome(), "programs")));
        }

        [Fact]
        public void QuietUninstallExitCodes()
        {
            Env.Fresh();
            // With nothing installed, the quiet uninstall exits with 4.
            Assert.Equal(4, Env.Main("/uninstall", "/quiet"));

            string portable = Path.Combine(Env.Fresh(), "Stick");
            Assert.Equal(0, Env.Main("/quiet", "/mode=portable", "/dir=" + portable));
            // A portable copy gives exit code 5, and its files stay in place.
            Assert.Equal(5, Env.Main("/uninstall", "/quiet", "/dir=" + portable));
            Assert.True(File.Exists(Path.Combine(portable, "Norderen4.exe")));

            string foreign = Env.Fresh(), log = Path.Combine(foreign, "log.txt");
            // A folder without an installation gives exit code 6, is kept, and is named in the log
            // as not removed.
            Assert.Equal(6, Env.Main("/uninstall", "/quiet", "/dir=" + foreign, "/log=" + log));
            Assert.True(Directory.Exists(foreign));
            Assert.Contains("nicht entfernt: " + foreign, File.ReadAllText(log));
        }

        [Fact]
        public void SettingsAndDocumentsTakeEverythingInTheirFolders()
        {
            string dir = Installed();
            // An extra profiles folder checks that removing documents takes the whole folder and
            // not only known contents.
            Directory.CreateDirectory(Path.Combine(Sys.Documents(), "profiles"));
            Assert.Equal(0, Env.Main("/uninstall", "/quiet", "/dir=" + dir, "/remove=settings,documents"));
            // Removing settings deletes all of Sys.UserHome, including the cache and program
            // folders that Installed made.
            Assert.False(Directory.Exists(Sys.UserHome()));
            Assert.False(Directory.Exists(Sys.Documents()));
        }

        [Fact]
        public void AnAutostartOfAnotherFolderStays()
        {
            // The quoted path points to an exe in a different fresh folder, so this Run value
            // belongs to another installation.
            string dir = Installed(), other = "\"" + Path.Combine(Env.Fresh(), "Norderen4.exe") + "\"";
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey, true)) run.SetValue("Norderen4", other);
            Assert.Equal(0, Env.Main("/uninstall", "/quiet", "/dir=" + dir));
            // Uninstalling dir must leave that other value unchanged while still deleting dir.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey)) Assert.Equal(other, run.GetValue("Norderen4"));
            Assert.False(Directory.Exists(dir));
        }
    }
}
