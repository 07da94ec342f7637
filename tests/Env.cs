using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using BrivaTia;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // What the tests share: the stand-in update server, fresh folders, the program's start and
    // a driver for its windows.
    internal static class Env
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Server;

        static Env()
        {
            // The tests install and uninstall for real, settings and documents included: they run
            // only in a home folder of their own, as the README's command gives them.
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!home.StartsWith(Path.GetTempPath())) throw new InvalidOperationException("HOME must be a new temporary folder, not " + home);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(home, "registry"));
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            UpdateServer.Server.Start(port, Bin);
            Server = "http://127.0.0.1:" + port + "/";
            Environment.SetEnvironmentVariable("NORDEREN_UPDATES", Server);
        }

        // A new empty folder, and no registered installation.
        public static string Fresh()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Sys.UninstallKey, false);
            string dir = Path.Combine(Path.GetTempPath(), "briva-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // BrivaTia.exe's Main, as the program starts with these switches. Main leaves its log
        // closed behind it, which a second run in the same process writes to, so each run gets
        // one; a /log among the switches comes later and wins.
        public static int Main(params string[] args)
        {
            string log = "/log=" + Path.Combine(Path.GetTempPath(), "briva-" + Guid.NewGuid().ToString("N") + ".log");
            return (int)typeof(Options).Assembly.EntryPoint.Invoke(null, new object[] { new[] { log }.Concat(args).ToArray() });
        }

        public static string Zip(string dir, params string[] names)
        {
            string zip = Path.Combine(dir, "package.zip");
            using (ZipArchive z = ZipFile.Open(zip, ZipArchiveMode.Create))
                foreach (string n in names)
                    using (StreamWriter w = new StreamWriter(z.CreateEntry(n).Open())) w.Write(n);
            return zip;
        }

        // Runs a window on its own STA thread; each step is tried every 100 ms until it returns
        // true, then the next; after the last the window is closed.
        public static void Drive(Action run, params Func<Form, bool>[] steps)
        {
            Exception error = null;
            Thread t = new Thread(() =>
            {
                int i = 0;
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault();
                    if (f == null) return;
                    try { if (steps[i](f)) i++; }
                    catch (Exception ex) { error = ex; i = steps.Length; }
                    if (i == steps.Length) { timer.Stop(); f.Close(); }
                };
                timer.Start();
                try { run(); } catch (Exception ex) { error = error ?? ex; }
            }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(TimeSpan.FromSeconds(90)), "the window did not get through its steps");
            if (error != null) throw error;
        }

        public static T Find<T>(Control c, Func<T, bool> match) where T : Control
        {
            foreach (Control x in c.Controls)
            {
                if (x is T t && match(t)) return t;
                T inner = Find(x, match);
                if (inner != null) return inner;
            }
            return null;
        }

        // Clicks the visible button with this text key once the window is free to take it.
        public static bool Click(Form f, string key)
        {
            Button b = Find<Button>(f, x => x.Text == Localizer.Translate(key) && x.Visible && x.Enabled);
            if (b != null) f.BeginInvoke(new Action(b.PerformClick));
            return b != null;
        }

        // Answers the open message box with the button of this result (Mono's buttons carry it
        // only in their English text).
        public static bool Answer(Form f, DialogResult result)
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x != f);
            Button b = box == null ? null : Find<Button>(box, x => x.Text.Replace("&", "") == result.ToString());
            if (b != null) box.BeginInvoke(new Action(b.PerformClick));
            return b != null;
        }

        // The text of the shown page's explanation.
        public static string Explain(Form f)
        {
            TextBox t = Find<TextBox>(f, x => x.AccessibleName == Localizer.Translate("explain") && x.Parent.Visible);
            return t == null ? "" : t.Text;
        }

        public static bool Heading(Form f, string key)
        {
            return f.Text.StartsWith(Localizer.Translate(key) + " - ");
        }
    }
}
