using System;
using System.IO;
using System.Windows.Forms;
using BrivaTia;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class UninstallTests
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        // A quiet installation with autostart into a new folder, and some cache, programs and settings of Norderen's.
        private static string Installed()
        {
            string dir = Path.Combine(Env.Fresh(), "N4");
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
            Assert.Null(Sys.Existing(out mode, out version));
            Assert.False(Directory.Exists(Path.Combine(Sys.UserHome(), "rendercache")));
            Assert.False(Directory.Exists(Path.Combine(Sys.UserHome(), "programs")));
            Assert.False(Directory.Exists(Path.Combine(Sys.UserHome(), "chess")));
            Assert.True(File.Exists(Path.Combine(Sys.UserHome(), "settings.json")));
        }

        [Fact]
        public void UninstallWindowRemovesTheInstallationAndTheChosenData()
        {
            string dir = Installed();
            Env.Drive(() => Application.Run(new UninstallForm(dir, false)),
                f =>
                {
                    CheckBox settings = Env.Find<CheckBox>(f, x => x.Text == Localizer.Translate("u_settings", Sys.UserHome()));
                    CheckBox progs = Env.Find<CheckBox>(f, x => x.Text == Localizer.Translate("u_progs"));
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
            Assert.Equal(0, Env.Main("/uninstall", "/quiet", "/remove=cache,programs"));
            AssertRemoved(dir);
        }

        [Fact]
        public void QuietUninstallExitCodes()
        {
            Env.Fresh();
            Assert.Equal(4, Env.Main("/uninstall", "/quiet"));

            string portable = Path.Combine(Env.Fresh(), "Stick");
            Assert.Equal(0, Env.Main("/quiet", "/mode=portable", "/dir=" + portable));
            Assert.Equal(5, Env.Main("/uninstall", "/quiet", "/dir=" + portable));
            Assert.True(File.Exists(Path.Combine(portable, "Norderen4.exe")));

            string foreign = Env.Fresh(), log = Path.Combine(foreign, "log.txt");
            Assert.Equal(6, Env.Main("/uninstall", "/quiet", "/dir=" + foreign, "/log=" + log));
            Assert.True(Directory.Exists(foreign));
            Assert.Contains("nicht entfernt: " + foreign, File.ReadAllText(log));
        }

        [Fact]
        public void SettingsAndDocumentsTakeEverythingInTheirFolders()
        {
            string dir = Installed();
            Directory.CreateDirectory(Path.Combine(Sys.Documents(), "profiles"));
            Assert.Equal(0, Env.Main("/uninstall", "/quiet", "/dir=" + dir, "/remove=settings,documents"));
            Assert.False(Directory.Exists(Sys.UserHome()));
            Assert.False(Directory.Exists(Sys.Documents()));
        }

        [Fact]
        public void AnAutostartOfAnotherFolderStays()
        {
            string dir = Installed(), other = "\"" + Path.Combine(Env.Fresh(), "Norderen4.exe") + "\"";
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey, true)) run.SetValue("Norderen4", other);
            Assert.Equal(0, Env.Main("/uninstall", "/quiet", "/dir=" + dir));
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey)) Assert.Equal(other, run.GetValue("Norderen4"));
            Assert.False(Directory.Exists(dir));
        }
    }
}
