/*
 * Drives the setup program end to end. Each test starts from Env.Fresh and then either calls
 * Env.Main with command-line switches or runs a SetupForm inside Env.Drive, passing step functions
 * that each act on the current form and return a bool. Afterwards the tests check the disk, the
 * settings.json under Sys.UserHome, the log and page texts captured during the steps. Texts are
 * compared through Localizer, so the checks do not depend on one language. The last test calls the
 * private ResolveDir through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrivaTia;
using Xunit;

namespace Tests
{
    public class SetupTests
    {
        [Fact]
        public void RunFileInstallsAtOnceAndReachesTheDonePage()
        {
            // Env.Fresh returns a new folder; the install goes into its N4 subfolder, and the
            // answers and log files sit beside that subfolder.
            string dir = Env.Fresh();
            Options o = new Options { Dir = Path.Combine(dir, "N4"), ScreenReader = true };
            // Only the catalog entry named chess is chosen, so exactly one program archive is
            // expected under the user home afterwards.
            o.Programs.Add(Catalog.Programs().First(p => p.Name == "chess"));
            string run = Path.Combine(dir, "answers.json"), log = Path.Combine(dir, "log.txt");
            // The serialized Options serve as the answers file for /run, and the test later
            // expects setup to delete that file.
            File.WriteAllText(run, o.ToJson());
            int rc = -1;
            string done = null;
            // The second step only acts on the page headed h_done, and the assignment inside its
            // condition keeps the page text for the asserts below.
            Env.Drive(() => rc = Env.Main("/run", run, "/log=" + log),
                f => Env.Heading(f, "h_done") && (done = Env.Explain(f)) != null);

            Assert.Equal(0, rc);
            Assert.False(File.Exists(run));
            Assert.True(File.Exists(Path.Combine(o.Dir, "Norderen4.exe")));
            Assert.Contains(Localizer.Translate("done_progs"), done);
            // The screen-reader choice must reach the per-user settings.json as a JSON true.
            Assert.Contains("\"screenreader\":true", File.ReadAllText(Path.Combine(Sys.UserHome(), "settings.json")));
            Assert.True(File.Exists(Path.Combine(Sys.UserHome(), "programs", "chess", "chess.zip")));
            // The log line carries a space before the translated done message.
            Assert.Contains(" " + Localizer.Translate("p_done"), File.ReadAllText(log));
        }

        [Fact]
        public void InstallNowInstallsForThisUserIntoTheDefaultFolder()
        {
            Env.Fresh();
            // The quick button skips the wizard pages, so the only step left is to wait for the
            // done heading.
            Env.Drive(() => Application.Run(new SetupForm(null)),
                f => Env.Click(f, "b_quick"),
                f => Env.Heading(f, "h_done"));
            // A quick install goes into the per-user default folder given by
            // Sys.DefaultDir(Mode.User).
            Assert.True(File.Exists(Path.Combine(Sys.DefaultDir(Mode.User), "Norderen4.exe")));
        }

        [Fact]
        public void WizardInstallsAPortableCopyWithTheProgramsOfACheckedCategory()
        {
            string dir = Path.Combine(Env.Fresh(), "Stick");
            string summary = null, done = null;
            Env.Drive(() => Application.Run(new SetupForm(null)),
                f => Env.Click(f, "b_more"),
                f =>
                {
                    // The portable mode is picked by the radio button's localized text rather than
                    // by its control name.
                    Env.Find<RadioButton>(f, x => x.Text == Localizer.Translate("r_portable")).Checked = true;
                    return Env.Click(f, "b_next");
                },
                f =>
                {
                    // The folder box is found by its accessible name, which is the plain form of
                    // the l_dir label.
                    Env.Find<TextBox>(f, x => x.AccessibleName == Localizer.Plain("l_dir")).Text = dir;
                    return Env.Heading(f, "h_dir") && Env.Click(f, "b_next");
                },
                f =>
                {
                    TreeView tree = Env.Find<TreeView>(f, x => true);
                    // Returning false keeps this step pending until the catalog has filled the
                    // tree.
                    if (tree.Nodes.Count == 0) return false;
                    Assert.Equal(new[] { "Games", "Messaging", "Office" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    TreeNode chat = tree.Nodes[1];
                    // Checking the Messaging category at index 1 must check every program under
                    // it; the summary later lists these as Telegram and WhatsApp.
                    chat.Checked = true;
                    Assert.All(chat.Nodes.Cast<TreeNode>(), n => Assert.True(n.Checked));
                    return Env.Click(f, "b_next");
                },
                f => Env.Heading(f, "h_settings") && Env.Click(f, "b_next"),
                f => Env.Heading(f, "h_summary") && (summary = Env.Explain(f)) != null && Env.Click(f, "b_install"),
                f => Env.Heading(f, "h_done") && (done = Env.Explain(f)) != null);

            Assert.Contains(Localizer.Translate("s_progs", "Norderen Telegram, Norderen WhatsApp"), summary);
            Assert.Contains(Localizer.Translate("done_portable"), done);
            // A portable copy keeps portable.txt and its programs in its own folder rather than
            // under Sys.UserHome.
            Assert.True(File.Exists(Path.Combine(dir, "portable.txt")));
            Assert.True(File.Exists(Path.Combine(dir, "programs", "whatsapp", "whatsapp.zip")));
            Assert.True(File.Exists(Path.Combine(dir, "programs", "telegram", "telegram.zip")));
        }

        [Fact]
        public void ProgramsPageShowsCatalogErrAndLoadsOnTheNextVisit()
        {
            Env.Fresh();
            // The message is formatted with a NUL as its argument and only the part before the NUL
            // is kept, giving the fixed start of the error text whatever the argument.
            string failed = Localizer.Translate("catalog_err", "\0").Split('\0')[0];
            // Port 1 on the loopback address gives an updates server that cannot be reached, so
            // the first catalog load fails.
            Environment.SetEnvironmentVariable("NORDEREN_UPDATES", "http://127.0.0.1:1/");
            int waited = 0, nodes = 0;
            try
            {
                Env.Drive(() => Application.Run(new SetupForm(null)),
                    f => Env.Click(f, "b_more"),
                    f => Env.Heading(f, "h_mode") && Env.Click(f, "b_next"),
                    f => Env.Heading(f, "h_dir") && Env.Click(f, "b_next"),
                    f =>
                    {
                        // This step returns false until the description shows the error start; it
                        // then restores the real server before going back.
                        if (!Env.Find<TextBox>(f, x => x.AccessibleName == Localizer.Translate("l_desc")).Text.StartsWith(failed)) return false;
                        Environment.SetEnvironmentVariable("NORDEREN_UPDATES", Env.Server);
                        return Env.Click(f, "b_back");
                    },
                    // Leaving the page and coming back before the load ends starts a second load.
                    f => Env.Heading(f, "h_dir") && Env.Click(f, "b_next") && Env.Click(f, "b_back") && Env.Click(f, "b_next"),
                    f => (nodes = Env.Find<TreeView>(f, x => true).Nodes.Count) > 0 && ++waited == 10 && Env.Click(f, "b_cancel"),
                    f => Env.Answer(f, DialogResult.Yes) && false);
            }
            finally { Environment.SetEnvironmentVariable("NORDEREN_UPDATES", Env.Server); }
            // Three categories, as in the wizard test, show that the repeated load did not add a
            // second set.
            Assert.Equal(3, nodes);
        }

        [Fact]
        public void ResolveDirTakesASubfolderOfAForeignOrForbiddenFolder()
        {
            string empty = Env.Fresh(), foreign = Env.Fresh(), installed = Env.Fresh();
            File.WriteAllText(Path.Combine(foreign, "letter.txt"), "");
            File.WriteAllText(Path.Combine(installed, "Norderen4.exe"), "");
            File.WriteAllText(Path.Combine(installed, "settings.json"), "");
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // ResolveDir is private, so it is invoked through reflection on a real form, with
            // false as the second argument in every case.
            MethodInfo resolve = typeof(SetupForm).GetMethod("ResolveDir", BindingFlags.NonPublic | BindingFlags.Instance);
            using (SetupForm form = new SetupForm(null))
                foreach (KeyValuePair<string, string> c in new Dictionary<string, string>
                {
                    { empty, empty },
                    { installed, installed },
                    { foreign, Path.Combine(foreign, "Norderen 4") },
                    { home, Path.Combine(home, "Norderen 4") },
                })
                {
                    // An empty folder and a folder holding Norderen4.exe and settings.json are
                    // kept as given, while a folder with an unrelated file and the user profile
                    // each get a Norderen 4 subfolder.
                    Options o = new Options { Dir = c.Key };
                    // ResolveDir must return true in all four cases.
                    Assert.True((bool)resolve.Invoke(form, new object[] { o, false }));
                    Assert.Equal(c.Value, o.Dir);
                }
        }
    }
}
