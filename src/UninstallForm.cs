/*
 * Window that asks which extra data to remove, confirms, and runs the uninstall. The constructor
 * builds one page with four check boxes and three buttons; Go gathers the choices, asks for
 * confirmation and permission to end running programs, then runs Uninstaller on a background
 * thread. Done is marshalled back to the UI thread and swaps the controls for a result text and a
 * Close button. The busy flag, set from the start of removal until Done, blocks closing the window
 * meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace BrivaTia
{
    internal class UninstallForm : BaseForm
    {
        private readonly string dir;
        private readonly bool machine;
        private Page page;
        private CheckBox cCache, cProgs, cSettings, cDocs;
        private Button bGo, bCancel, bClose;
        /// <summary>
        /// While true, FormClosing cancels every close attempt, so the window cannot go away under
        /// the worker thread.
        /// </summary>
        private bool busy;

        protected override string TitleBase { get { return Localizer.Translate("u_title"); } }

        public UninstallForm(string dir, bool machine)
        {
            this.dir = dir;
            this.machine = machine;
            Text = TitleBase;

            page = MakePage("u", Localizer.Translate("u_intro", dir));
            // Only the cache box starts ticked; the settings and documents labels show the paths
            // they affect.
            cCache = Check(Localizer.Translate("u_cache"), true);
            cProgs = Check(Localizer.Translate("u_progs"), false);
            cSettings = Check(Localizer.Translate("u_settings", Sys.UserHome()), false);
            cDocs = Check(Localizer.Translate("u_docs", Sys.Documents()), false);
            foreach (CheckBox c in new[] { cCache, cProgs, cSettings, cDocs }) page.Panel.Controls.Add(c);
            // Settings includes cache and programs: ticking it ticks and locks both, and unticking
            // unlocks them but leaves them ticked.
            cSettings.CheckedChanged += delegate
            {
                if (cSettings.Checked) cCache.Checked = cProgs.Checked = true;
                cCache.Enabled = cProgs.Enabled = !cSettings.Checked;
            };

            // Close stays hidden until Done; Cancel is the CancelButton, so Escape closes the
            // window before work starts.
            bClose = MakeButton("b_finish", delegate { Close(); });
            bCancel = MakeButton("b_cancel", delegate { Close(); });
            bGo = MakeButton("u_go", delegate { Go(); });
            foreach (Button b in new[] { bClose, bCancel, bGo }) buttons.Controls.Add(b);
            bClose.Visible = false;
            CancelButton = bCancel;
            FormClosing += delegate (object s, FormClosingEventArgs e) { if (busy) e.Cancel = true; };
            Shown += delegate { Show(page, TitleBase); };
        }

        private CheckBox Check(string text, bool on)
        {
            // A maximum width of 660 with height 0 makes long labels wrap instead of widening the
            // form.
            return new CheckBox { Text = text, Checked = on, AutoSize = true, MaximumSize = new Size(660, 0), Margin = new Padding(0, 8, 0, 0) };
        }

        private void Go()
        {
            // When settings is chosen it already covers cache and programs, so those are not
            // listed again. Example: cache and documents ticked lists the cache and documents
            // texts, joined by a comma.
            List<string> what = new List<string>();
            if (cSettings.Checked) what.Add(Localizer.Translate("u_w_settings"));
            else
            {
                if (cCache.Checked) what.Add(Localizer.Translate("u_w_cache"));
                if (cProgs.Checked) what.Add(Localizer.Translate("u_w_progs"));
            }
            if (cDocs.Checked) what.Add(Localizer.Translate("u_w_docs"));
            string question = Localizer.Translate("u_sure") + (what.Count > 0 ? Localizer.Translate("u_sure_more", string.Join(", ", what.ToArray())) : "");
            // No is the default button, so pressing Enter does not start the removal.
            if (MessageBox.Show(this, question, TitleBase, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;

            List<Process> running = Sys.RunningNorderen(dir);
            if (running.Count > 0)
            {
                // Declining to end running programs aborts with nothing removed.
                if (MessageBox.Show(this, Localizer.Translate("running"), TitleBase, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                Sys.Kill(running);
            }

            busy = true;
            // Buttons are disabled before the thread starts so Go cannot run twice.
            bGo.Enabled = bCancel.Enabled = false;
            Say(Localizer.Translate("u_working"));

            // Check box states are read on the UI thread, because the worker must not touch
            // controls.
            bool cache = cCache.Checked;
            bool progs = cProgs.Checked;
            bool settings = cSettings.Checked;
            bool docs = cDocs.Checked;
            new Thread(delegate ()
            {
                Uninstaller u = new Uninstaller();
                // A failure that stops the run is listed like any item left behind, so Done runs.
                try { u.Run(dir, machine, cache, progs, settings, docs); }
                catch (Exception ex) { u.Problems.Add(ex.Message); }
                // BeginInvoke runs Done on the UI thread, which owns the controls it changes.
                BeginInvoke(new Action(delegate { Done(u); }));
            }) { IsBackground = true }.Start();
        }

        private void Done(Uninstaller u)
        {
            busy = false;
            foreach (CheckBox c in new[] { cCache, cProgs, cSettings, cDocs }) c.Visible = false;
            bGo.Visible = bCancel.Visible = false;
            bClose.Visible = true;
            AcceptButton = bClose;
            // Without problems the done text is shown; otherwise the items left behind are listed,
            // comma-separated.
            page.Explain.Text = u.Problems.Count == 0 ? Localizer.Translate("u_done") : Localizer.Translate("u_partly", string.Join(", ", u.Problems.ToArray()));
            Show(page, TitleBase);
        }
    }
}
