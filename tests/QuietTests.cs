/*
 * Runs the setup without its windows and checks what it leaves behind: files, registry values,
 * shortcuts, log lines, exit codes and SetupException messages. It does so through Env.Main with
 * /quiet switches, through Installer.Run directly, or as a separate mono process, each time
 * against the update server that Env starts. Each test starts from Env.Fresh, which removes the
 * user's uninstall entry, so Sys.Existing sees only what that test wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using BrivaTia;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class QuietTests
    {
        [Fact]
        public void QuietInstallFromTheServerWithTwoPrograms()
        {
            string dir = Path.Combine(Env.Fresh(), "N4"), log = Path.Combine(dir + ".log");
            // Mode defaults to User, so the programs go under Sys.UserHome(). Each file is named
            // after the last part of its URL, so norderen4/programs/chess.zip gives chess.zip.
            Assert.Equal(0, Env.Main("/quiet", "/dir=" + dir, "/programs=chess,office", "/autostart", "/log=" + log));

            Mode mode;
            string version;
            Assert.Equal(dir, Sys.Existing(out mode, out version));
            Assert.Equal(Mode.User, mode);
            Assert.Equal(UpdateServer.Server.Version, version);
            Assert.True(File.Exists(Path.Combine(dir, "Norderen4.exe")));
            // Links copies the running setup into dir, because it is not there yet.
            Assert.True(File.Exists(Path.Combine(dir, "BrivaTia.exe")));
            Assert.True(File.Exists(Path.Combine(Sys.UserHome(), "programs", "chess", "chess.zip")));
            Assert.True(File.Exists(Path.Combine(Sys.UserHome(), "programs", "office", "office.zip")));
            Assert.Contains("TargetPath=" + Path.Combine(dir, "Norderen4.exe"),
                File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Norderen 4.lnk")));
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Equal("\"" + Path.Combine(dir, "Norderen4.exe") + "\"", run.GetValue("Norderen4"));
            string text = File.ReadAllText(log);
            // Download reports a percent only when it changes, and done * 100 / size reaches 100
            // with the last chunk.
            Assert.Contains(" " + Localizer.Translate("p_download", UpdateServer.Server.Version, 100), text);
            Assert.Contains(" OK " + dir, text);
        }

        [Fact]
        public void QuietPortableInstallFromAZipLeavesNothingInWindows()
        {
            string dir = Path.Combine(Env.Fresh(), "N4");
            string zip = Env.Zip(Env.Fresh(), "Norderen4.exe", "voices/de.txt");
            // With /zip there is no download, and portable mode skips Links, so there is no
            // uninstall entry and no copy of the setup. Run deletes only a zip that it downloaded
            // itself, so the given zip stays.
            Assert.Equal(0, Env.Main("/quiet", "/mode=portable", "/dir=" + dir, "/zip=" + zip));

            Mode mode;
            string version;
            Assert.True(File.Exists(Path.Combine(dir, "voices", "de.txt")));
            Assert.True(File.Exists(Path.Combine(dir, "portable.txt")));
            Assert.True(File.Exists(zip));
            Assert.Null(Sys.Existing(out mode, out version));
            Assert.False(File.Exists(Path.Combine(dir, "BrivaTia.exe")));
        }

        [Fact]
        public void QuietInstallExitCodes()
        {
            string dir = Env.Fresh(), log = Path.Combine(dir, "log.txt");
            string broken = Env.Zip(dir, "readme.txt");
            // The package has no Norderen4.exe, and Unpack checks for it before creating dir, so
            // N4 never appears.
            Assert.Equal(2, Env.Main("/quiet", "/dir=" + Path.Combine(dir, "N4"), "/zip=" + broken, "/log=" + log));
            Assert.Contains("FEHLER " + Localizer.Translate("err_noexe"), File.ReadAllText(log));
            Assert.False(Directory.Exists(Path.Combine(dir, "N4")));

            // ZipFile.OpenRead throws FileNotFoundException for a missing zip, which Unpack does
            // not turn into a SetupException; the test expects 1 here, not 2.
            Assert.Equal(1, Env.Main("/quiet", "/dir=" + Path.Combine(dir, "N4"), "/zip=" + Path.Combine(dir, "missing.zip")));
        }

        [Fact]
        public void ServerFailuresStopTheInstallationWithTheirMessages()
        {
            string site = Env.Fresh(), dir = Path.Combine(site, "N4");
            Directory.CreateDirectory(Path.Combine(site, "norderen4"));
            long size = new FileInfo(Env.Zip(site, "Norderen4.exe")).Length;
            string latest = Path.Combine(site, "norderen4", "latest.json");
            try
            {
                // The first case uses port 1 on loopback, which the test expects to give err_net.
                // The others address site as a file URI: first with no windows entry, then with a
                // Sha256 of 00 that cannot match the package.
                foreach (string[] c in new[]
                {
                    new[] { "http://127.0.0.1:1/", null, "err_net" },
                    new[] { new Uri(site + "/").AbsoluteUri, "{\"mac\":{}}", "err_unavailable" },
                    new[] { new Uri(site + "/").AbsoluteUri, "{\"windows\":{\"Version\":\"4.9.0\",\"Url\":\"package.zip\",\"Size\":" + size + ",\"Sha256\":\"00\"}}", "err_sum" },
                })
                {
                    Environment.SetEnvironmentVariable("NORDEREN_UPDATES", c[0]);
                    if (c[1] != null) File.WriteAllText(latest, c[1]);
                    SetupException ex = Assert.Throws<SetupException>(() => new Installer().Run(new Options { Dir = dir }));
                    // The message is translated with a NUL as its argument and then cut at the
                    // NUL, so only the fixed text before the argument is compared.
                    Assert.StartsWith(Localizer.Translate(c[2], "\0").Split('\0')[0], ex.Message);
                    // Every case fails before Unpack, so dir is never created.
                    Assert.False(Directory.Exists(dir));
                }
            }
            finally { Environment.SetEnvironmentVariable("NORDEREN_UPDATES", Env.Server); }
        }

        [Fact]
        public void AProgramThatFailsIsListedAndTheRunGoesOn()
        {
            string dir = Path.Combine(Env.Fresh(), "N4");
            Options o = new Options { Mode = Mode.Portable, Dir = dir };
            // The server has no such file, so this download fails and the title goes into Failed,
            // while office is still fetched after it.
            o.Programs.Add(new Prog { Name = "gone", Title = "Gone", Url = "norderen4/programs/gone.zip" });
            o.Programs.AddRange(Catalog.Programs().FindAll(p => p.Name == "office"));
            Installer inst = new Installer();
            inst.Run(o);
            Assert.Equal(new[] { "Gone" }, inst.Failed);
            Assert.False(File.Exists(Path.Combine(dir, "programs", "gone", "gone.zip")));
            Assert.True(File.Exists(Path.Combine(dir, "programs", "office", "office.zip")));
        }

        [Fact]
        public void GermanUserInterfaceGetsGermanTextsAndCatalog()
        {
            string dir = Path.Combine(Env.Fresh(), "N4"), log = dir + ".log";
            // Runs as its own mono process with LANG set to German; the log should then hold
            // German texts and the German program title.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Env.Bin, "BrivaTia.exe") + "\" /quiet \"/dir=" + dir + "\" /programs=chess \"/log=" + log + "\"")
            { UseShellExecute = false };
            psi.EnvironmentVariables["LANG"] = "de_DE.UTF-8";
            using (Process p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
            string text = File.ReadAllText(log);
            Assert.Contains(" Suche nach der neuesten Fassung...", text);
            Assert.Contains(" Lade das Programm Schach herunter...", text);
        }
    }
}
