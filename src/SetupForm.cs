/*
 * Runs a setup wizard in one form. The welcome page offers either a quick install with defaults or
 * five question pages (mode, folder, programs, settings, summary), and after those come a progress
 * page and a result page. index tracks the current question page and is -1 on the welcome page.
 * Collect turns the controls into Options, ResolveDir normalises the folder, and Install either
 * relaunches elevated or runs the Installer on a worker thread, with progress and the result
 * marshalled back through BeginInvoke. busy blocks going back and closing while the worker runs,
 * and a non-null preset skips all questions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BrivaTia;

/// <summary>Das Einrichtungsprogramm: erst alles fragen, dann installieren, danach Fortschritt
/// und Ergebnis. Die Stufen zeigt das Fenster nacheinander; der Fortschritt wird angezeigt
/// und angesagt.</summary>
class SetupForm : BaseForm
{
    /// <summary>
    /// Mode, folder and StartAfter of the last install started here; Finish reads Dir from it to
    /// launch the installed program.
    /// </summary>
    readonly Options opt;
    /// <summary>
    /// Only the question pages, in step order; welcome, progress and done are shown directly and
    /// are not counted as steps.
    /// </summary>
    readonly List<Page> wizard;
    Page pWelcome;
    Page pMode;
    Page pDir;
    Page pProgs;
    Page pSettings;
    Page pSummary;
    Page pProgress;
    Page pDone;
    int index;
    /// <summary>
    /// Folder of an installation found at startup, or null; existingMode is its mode and is only
    /// meaningful when this is non-null.
    /// </summary>
    readonly string existingDir;
    readonly Mode existingMode;
    /// <summary>
    /// True from the start of an install until Installed runs on the UI thread; it disables
    /// Back/Next and makes OnClosing refuse to close.
    /// </summary>
    bool busy;
    /// <summary>
    /// Set by the quick install so that Back on the result page returns to the welcome page instead
    /// of the summary.
    /// </summary>
    bool quick;
    /// <summary>
    /// Set only after a successful load, so a failed catalog load is retried on the next visit to
    /// the programs page.
    /// </summary>
    bool progsLoaded;
    List<Prog> catalog;
    RadioButton rUser;
    RadioButton rMachine;
    RadioButton rPortable;
    TextBox tDir;
    Button bBrowse;
    TreeView tree;
    TextBox tDesc;
    Button bAll;
    Button bNone;
    /// <summary>
    /// While true, TreeAfterCheck ignores events, because setting Checked from code raises
    /// AfterCheck again.
    /// </summary>
    bool treeGuard;
    CheckBox cSr;
    CheckBox cMenu;
    CheckBox cDesk;
    CheckBox cAuto;
    CheckBox cStart;
    ProgressBar bar;
    TextBox tLog;
    Button bQuick;
    Button bMore;
    Button bBack;
    Button bNext;
    Button bCancel;
    Button bFinish;
    /// <summary>
    /// Mode selected before the latest radio change; ModeChanged uses it to tell whether the folder
    /// still holds the old default.
    /// </summary>
    Mode lastMode;
    /// <summary>
    /// Lets OnClosing close the form without asking after an elevated handoff or Finish.
    /// </summary>
    bool finished;

    protected override string TitleBase => Localizer.Translate("title") + " " + Localizer.Version;

    /// <summary>Vorgegebene Antworten, die sofort installiert werden, sonst null.</summary>
    public SetupForm(Options preset)
    {
        // Starts empty and is filled by Install; it is separate from the preset argument.
        opt = new Options();
        wizard = new List<Page>();
        index = -1;
        Text = TitleBase;

        existingDir = Sys.Existing(out existingMode, out _);

        // Willkommen
        pWelcome = MakePage("welcome", Localizer.Translate("welcome") +
            (existingDir != null ? Localizer.Translate("welcome_existing", existingDir) : ""));

        // Art
        pMode = MakePage("mode", "");
        rUser = Radio("r_user");
        rMachine = Radio("r_machine");
        rPortable = Radio("r_portable");
        foreach (RadioButton r in new[] { rUser, rMachine, rPortable }) pMode.Panel.Controls.Add(r);
        pMode.First = rUser;

        // Verzeichnis
        pDir = MakePage("dir", "");
        Label lDir = new Label { Text = Localizer.Translate("l_dir"), AutoSize = true, Margin = new Padding(0, 8, 0, 0) };
        tDir = new TextBox { Width = 640, AccessibleName = Localizer.Plain("l_dir") };
        bBrowse = MakeButton("b_browse", (s, e) => Browse());
        pDir.Panel.Controls.Add(lDir); pDir.Panel.Controls.Add(tDir); pDir.Panel.Controls.Add(bBrowse);
        pDir.First = tDir;

        // Programme
        pProgs = MakePage("progs", "");
        Label lTree = new Label { Text = Localizer.Translate("l_tree"), AutoSize = true };
        tree = new TreeView { CheckBoxes = true, Width = 660, Height = 190, HideSelection = false,
            AccessibleName = Localizer.Plain("l_tree") };
        tree.AfterCheck += TreeAfterCheck;
        tree.AfterSelect += (s, e) => Describe();
        Label lDesc = new Label { Text = Localizer.Translate("l_desc"), AutoSize = true };
        tDesc = new TextBox { Multiline = true, ReadOnly = true, Width = 660, Height = 80,
            ScrollBars = ScrollBars.Vertical, AccessibleName = Localizer.Translate("l_desc"),
            BackColor = SystemColors.Window };
        FlowLayoutPanel subrow = new FlowLayoutPanel { AutoSize = true };
        bAll = MakeButton("b_all", (s, e) => CheckAll(true));
        bNone = MakeButton("b_none", (s, e) => CheckAll(false));
        subrow.Controls.Add(bAll); subrow.Controls.Add(bNone);
        foreach (Control c in new Control[] { lTree, tree, lDesc, tDesc, subrow })
            pProgs.Panel.Controls.Add(c);
        pProgs.First = tree;

        // Einstellungen
        pSettings = MakePage("settings", "");
        cSr = Check("c_sr", false);
        cMenu = Check("c_startmenu", true);
        cDesk = Check("c_desktop", true);
        cAuto = Check("c_autostart", false);
        foreach (CheckBox b in new[] { cSr, cMenu, cDesk, cAuto }) pSettings.Panel.Controls.Add(b);
        pSettings.First = cSr;

        // Zusammenfassung
        pSummary = MakePage("summary", "");
        pSummary.Panel.RowStyles[0] = new RowStyle(SizeType.Absolute, 390);

        // Fortschritt
        pProgress = MakePage("progress", Localizer.Translate("progress"));
        pProgress.Panel.RowStyles[0] = new RowStyle(SizeType.Absolute, 100);
        Label lBar = new Label { Text = Localizer.Translate("l_bar"), AutoSize = true };
        bar = new ProgressBar { Width = 660, Height = 24, AccessibleName = Localizer.Translate("l_bar") };
        tLog = new TextBox { Multiline = true, ReadOnly = true, Width = 660, Height = 200,
            ScrollBars = ScrollBars.Vertical, AccessibleName = Localizer.Translate("l_bar"),
            BackColor = SystemColors.Window };
        foreach (Control c in new Control[] { lBar, bar, tLog }) pProgress.Panel.Controls.Add(c);

        // Fertig
        pDone = MakePage("done", "");
        cStart = Check("c_start", true);
        pDone.Panel.Controls.Add(cStart);
        // Five pages, so the headings read from step 1 of 5 to step 5 of 5.
        wizard.AddRange(new[] { pMode, pDir, pProgs, pSettings, pSummary });

        // Knoepfe
        bCancel = MakeButton("b_cancel", (s, e) => Close());
        bFinish = MakeButton("b_finish", (s, e) => Finish());
        bNext = MakeButton("b_next", (s, e) => Next());
        bBack = MakeButton("b_back", (s, e) => Back());
        bQuick = MakeButton("b_quick", (s, e) => Quick());
        // Starts the questions at the first page and clears quick, so Back later returns through
        // the wizard.
        bMore = MakeButton("b_more", (s, e) => { quick = false; index = 0; ShowWizard(); });
        foreach (Button b in new[] { bCancel, bFinish, bNext, bBack, bMore, bQuick })
            buttons.Controls.Add(b);
        // Escape triggers Close, which still goes through the confirmation in OnClosing.
        CancelButton = bCancel;

        // Voreinstellung
        rUser.Checked = true;
        // An existing machine install preselects Machine; any other existing mode falls back to
        // User, together with the found folder.
        if (existingDir != null)
        {
            (existingMode == Mode.Machine ? rMachine : rUser).Checked = true;
            tDir.Text = existingDir;
        }
        else tDir.Text = Sys.DefaultDir(Mode.User);
        lastMode = CurrentMode();
        // Handlers are attached only after the presets above, so setting them does not run
        // ModeChanged.
        rUser.CheckedChanged += (s, e) => ModeChanged();
        rMachine.CheckedChanged += (s, e) => ModeChanged();
        rPortable.CheckedChanged += (s, e) => ModeChanged();

        FormClosing += OnClosing;
        // The preset install starts on Shown, so its dialogs and progress appear over a visible
        // form.
        if (preset != null) Shown += (s, e) => Install(preset);
        else Shown += (s, e) => ShowWelcome();
    }

    RadioButton Radio(string key) =>
        new RadioButton { Text = Localizer.Translate(key), AutoSize = true, Margin = new Padding(0, 8, 0, 0) };

    CheckBox Check(string key, bool on) =>
        new CheckBox { Text = Localizer.Translate(key), Checked = on, AutoSize = true,
            MaximumSize = new Size(660, 0), Margin = new Padding(0, 8, 0, 0) };

    /// <summary>
    /// User is the fallback when neither other radio is checked.
    /// </summary>
    Mode CurrentMode() => rMachine.Checked ? Mode.Machine : rPortable.Checked ? Mode.Portable : Mode.User;

    /// <summary>Wechselt der Verzeichnisvorschlag nicht, wenn der Nutzer ihn selbst geaendert hat.</summary>
    void ModeChanged()
    {
        Mode m = CurrentMode();
        // The folder is replaced only if it is empty, still the previous mode's default, or the
        // existing install folder, all compared case-insensitively. For example, switching from
        // User to Machine with the User default in the box gives the Machine default, or the
        // existing folder when that install is a machine one; a typed path stays.
        if (string.IsNullOrEmpty(tDir.Text)
                || string.Equals(tDir.Text, Sys.DefaultDir(lastMode), StringComparison.OrdinalIgnoreCase)
                || (existingDir != null && string.Equals(tDir.Text, existingDir, StringComparison.OrdinalIgnoreCase)))
            tDir.Text = existingDir != null && m == existingMode ? existingDir : Sys.DefaultDir(m);
        // Updated on every change, also when the text was kept, so the next comparison uses the
        // mode just left.
        lastMode = m;
    }

    void Buttons(bool welcome, bool wizardPage, bool done)
    {
        // Quick and More show only on the welcome page; Back shows on question and result pages;
        // Cancel hides on the result page.
        bQuick.Visible = bMore.Visible = welcome;
        bBack.Visible = wizardPage || done;
        bNext.Visible = wizardPage;
        bFinish.Visible = done;
        bCancel.Visible = !done;
        bBack.Enabled = !busy;
        bNext.Enabled = !busy;
        bCancel.Enabled = true;
    }

    void ShowWelcome()
    {
        Buttons(true, false, false);
        // Cleared so Enter on the welcome page does not trigger a leftover default button.
        AcceptButton = null;
        Show(pWelcome, Localizer.Translate("h_welcome"));
    }

    void ShowWizard()
    {
        // index must lie between 0 and wizard.Count - 1 here; callers set it before calling.
        Page p = wizard[index];
        string step = Localizer.Translate("h_" + p.Key);
        string heading = Localizer.Translate("step", index + 1, wizard.Count, step);
        // Explanations are rebuilt on every visit, so free space follows the current folder text
        // and the summary follows the current answers.
        if (p == pDir) p.Explain.Text = heading + "\r\n\r\n" + DirText();
        else if (p == pSummary) p.Explain.Text = heading + "\r\n\r\n" + Summary();
        else if (p == pSettings)
        {
            bool portable = CurrentMode() == Mode.Portable;
            p.Explain.Text = heading + "\r\n\r\n" + Localizer.Translate("settings") + (portable ? Localizer.Translate("settings_portable") : "");
            // Portable installs create no shortcuts or autostart; Collect also forces those
            // options to false.
            cMenu.Enabled = cDesk.Enabled = cAuto.Enabled = !portable;
        }
        else if (p == pMode) p.Explain.Text = heading + "\r\n\r\n" + Localizer.Translate("mode");
        else if (p == pProgs) p.Explain.Text = heading + "\r\n\r\n" + Localizer.Translate("progs");

        Buttons(false, true, false);
        // On the last step Next becomes the install button, and Next then installs instead of
        // advancing.
        bNext.Text = p == pSummary ? Localizer.Translate("b_install") : Localizer.Translate("b_next");
        Show(p, step);
        // The catalog is fetched lazily after the page is shown, so the loading text is visible
        // meanwhile.
        if (p == pProgs && !progsLoaded) LoadCatalog();
    }

    string DirText()
    {
        // A negative value means free space is unknown, and the free-space sentence is then left
        // out.
        long free = Sys.FreeMb(tDir.Text);
        string drive = "";
        // An invalid path throws here; drive then stays empty.
        try { drive = Path.GetPathRoot(Path.GetFullPath(tDir.Text)); } catch { }
        return Localizer.Translate("dir", Installer.NeedMb,
            free >= 0 ? Localizer.Translate("dir_free", drive, free) : "");
    }

    string Summary()
    {
        Options o = Collect();
        StringBuilder sb = new StringBuilder(Localizer.Translate("summary"));
        sb.AppendLine(Localizer.Translate("s_mode", Localizer.Translate("m_" + o.Mode.ToString().ToLowerInvariant())));
        sb.AppendLine(Localizer.Translate("s_dir", o.Dir));
        sb.AppendLine(Localizer.Translate("s_progs", o.Programs.Count == 0 ? Localizer.Translate("s_none")
            : string.Join(", ", o.Programs.Select(p => p.Title).ToArray())));
        // The screen reader line is listed only when it is switched on.
        if (o.ScreenReader == true) sb.AppendLine(Localizer.Translate("s_sr", Localizer.OnOff(true)));
        if (o.Mode != Mode.Portable)
        {
            sb.AppendLine(Localizer.Translate("s_startmenu", Localizer.YesNo(o.StartMenu)));
            sb.AppendLine(Localizer.Translate("s_desktop", Localizer.YesNo(o.Desktop)));
            sb.AppendLine(Localizer.Translate("s_autostart", Localizer.YesNo(o.Autostart)));
        }
        return sb.ToString();
    }

    Options Collect()
    {
        Options o = new Options();
        o.Mode = CurrentMode();
        o.Dir = (tDir.Text ?? "").Trim();
        // Nullable: an unchecked box gives null rather than false.
        o.ScreenReader = cSr.Checked ? true : null;
        bool portable = o.Mode == Mode.Portable;
        o.StartMenu = !portable && cMenu.Checked;
        o.Desktop = !portable && cDesk.Checked;
        o.Autostart = !portable && cAuto.Checked;
        // Only second-level nodes carrying a Prog count; category nodes hold a string tag, and
        // before the catalog loads the tree is empty, so no programs are chosen.
        foreach (TreeNode cat in tree.Nodes)
            foreach (TreeNode n in cat.Nodes)
                if (n.Checked && n.Tag is Prog p) o.Programs.Add(p);
        return o;
    }

    /// <summary>Unterordner verwenden, wenn das Verzeichnis gesperrt oder mit Fremdem belegt ist.</summary>
    bool ResolveDir(Options o, bool tell)
    {
        if (string.IsNullOrEmpty(o.Dir)) { Error(Localizer.Translate("err_dir")); return false; }
        // Expands environment variables, makes the path absolute and strips trailing backslashes,
        // e.g. C:\Tools\ becomes C:\Tools; a path that cannot be resolved reports its exception
        // message and stops.
        try { o.Dir = Path.GetFullPath(Environment.ExpandEnvironmentVariables(o.Dir)).TrimEnd('\\'); }
        catch (Exception ex) { Error(Localizer.Translate("err_dirbad", ex.Message)); return false; }
        // A missing folder counts as empty.
        bool nonempty = Directory.Exists(o.Dir) && Directory.EnumerateFileSystemEntries(o.Dir).Any();
        // A forbidden folder, or one that already holds other files but no Norderen4.exe, gets a
        // subfolder instead, so files belonging to something else are not mixed in; an existing
        // installation keeps its folder.
        if (Sys.Forbidden(o.Dir) || (nonempty && !File.Exists(Path.Combine(o.Dir, "Norderen4.exe"))))
        {
            // Example: C:\Data with unrelated files becomes C:\Data\Norderen 4.
            string sub = Path.Combine(o.Dir, "Norderen 4");
            if (tell) MessageBox.Show(this, Localizer.Translate("dir_sub", o.Dir, sub), TitleBase,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            o.Dir = sub;
            // Writing the subfolder back to the text box keeps later pages and the summary in step
            // with the folder that will be used.
            tDir.Text = sub;
        }
        return true;
    }

    void Next()
    {
        Page p = wizard[index];
        // The folder page validates, and possibly moves to a subfolder, before advancing; the
        // resolved Options object itself is thrown away.
        if (p == pDir)
        {
            Options o = Collect();
            if (!ResolveDir(o, true)) return;
        }
        // The summary page installs instead of advancing, and stays on its index if resolving
        // fails.
        if (p == pSummary)
        {
            Options o = Collect();
            if (ResolveDir(o, true)) Install(o);
            return;
        }
        index++;
        ShowWizard();
    }

    /// <summary>Eine Stufe zurueck; nach der Ausfuehrung zur letzten Stufe oder zum Willkommen.</summary>
    void Back()
    {
        // Ignored while the worker runs.
        if (busy) return;
        // From the progress or result page: a quick install returns to the welcome page, a wizard
        // install to the summary step.
        if (pDone.Panel.Visible || pProgress.Panel.Visible)
        {
            if (quick) { quick = false; ShowWelcome(); return; }
            index = wizard.Count - 1;
            ShowWizard();
            return;
        }
        // From the first question page back to the welcome page, resetting index to -1.
        if (index <= 0) { index = -1; ShowWelcome(); return; }
        index--;
        ShowWizard();
    }

    /// <summary>Schnellinstallation mit den Voreinstellungen.</summary>
    void Quick()
    {
        quick = true;
        Options o = new Options();
        // Reuses the found install's mode and folder, else the User default; this path skips
        // ResolveDir and the tree, so no programs are selected.
        o.Mode = existingDir != null ? existingMode : Mode.User;
        o.Dir = existingDir ?? Sys.DefaultDir(Mode.User);
        Install(o);
    }

    void Browse()
    {
        using (FolderBrowserDialog dlg = new FolderBrowserDialog())
        {
            dlg.Description = Localizer.Translate("browse_title");
            dlg.ShowNewFolderButton = true;
            // Only an existing folder is preselected; a bad path in the box is ignored.
            try { if (Directory.Exists(tDir.Text)) dlg.SelectedPath = tDir.Text; } catch { }
            if (dlg.ShowDialog(this) == DialogResult.OK) tDir.Text = dlg.SelectedPath;
        }
        tDir.Focus();
    }

    // --- Programmkatalog --------------------------------------------------

    void LoadCatalog()
    {
        // Old nodes are removed and the loading notice is both shown and spoken.
        tree.Nodes.Clear();
        tDesc.Text = Localizer.Translate("loading");
        Say(Localizer.Translate("loading"));
        // Fetched on a background thread so the form stays responsive; success or the exception
        // text is handed back to the UI thread through BeginInvoke.
        new Thread(() =>
        {
            List<Prog> list = null; string err = null;
            try { list = Catalog.Programs(); }
            catch (Exception ex) { err = ex.Message; }
            BeginInvoke(new Action(() => CatalogLoaded(list, err)));
        }) { IsBackground = true }.Start();
    }

    void CatalogLoaded(List<Prog> list, string err)
    {
        // A load started by an earlier visit of the page may already have filled the tree.
        if (progsLoaded) return;
        // On failure the error is shown and spoken, and progsLoaded stays false so the next visit
        // tries again.
        if (list == null) { tDesc.Text = Localizer.Translate("catalog_err", err); Say(tDesc.Text); return; }
        progsLoaded = true;
        catalog = list;
        tree.BeginUpdate();
        // Categories and the programs inside them are sorted case-insensitively by the current
        // culture; a category node carries its title string as tag, a program node its Prog, which
        // TreeAfterCheck and Collect tell apart.
        foreach (IGrouping<string, Prog> g in list.GroupBy(p => p.CategoryTitle)
                   .OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase))
        {
            TreeNode cat = new TreeNode(g.Key) { Tag = g.Key };
            foreach (Prog p in g.OrderBy(p => p.Title, StringComparer.CurrentCultureIgnoreCase))
                cat.Nodes.Add(new TreeNode(p.Title) { Tag = p });
            tree.Nodes.Add(cat);
        }
        tree.EndUpdate();
        // Selecting the first category gives Describe something to show.
        if (tree.Nodes.Count > 0) tree.SelectedNode = tree.Nodes[0];
        Describe();
    }

    void TreeAfterCheck(object sender, TreeViewEventArgs e)
    {
        if (treeGuard) return;
        treeGuard = true;
        try
        {
            // Checking a category sets all of its programs to the same state.
            if (e.Node.Tag is string)                       // Kategorie
                foreach (TreeNode n in e.Node.Nodes) n.Checked = e.Node.Checked;
            else if (e.Node.Parent != null)                 // Programm
            {
                TreeNode cat = e.Node.Parent;
                // A category is checked only when all its programs are, e.g. two of three checked
                // leaves it unchecked; the guard stops this from cascading back down to the
                // siblings.
                cat.Checked = cat.Nodes.Cast<TreeNode>().All(n => n.Checked);
            }
        }
        finally { treeGuard = false; }
        // Refreshes the description, since a category line shows its checked count.
        Describe();
    }

    void CheckAll(bool on)
    {
        // The guard skips the per-node cascade, because every node is set here anyway.
        treeGuard = true;
        foreach (TreeNode cat in tree.Nodes)
        {
            cat.Checked = on;
            foreach (TreeNode n in cat.Nodes) n.Checked = on;
        }
        treeGuard = false;
        // Announces the whole catalog size when checking and zero when clearing.
        Say(Localizer.Translate("checked_n", on && catalog != null ? catalog.Count : 0));
        Describe();
    }

    void Describe()
    {
        TreeNode n = tree.SelectedNode;
        if (n == null) return;
        // Size is rounded to the nearest MiB with a minimum of 1: 1,572,864 bytes gives (1,572,864
        // + 524,288) / 1,048,576 = 2, and 300,000 bytes gives 0, raised to 1.
        if (n.Tag is Prog p)
            tDesc.Text = p.Title + "\r\n" + p.Description + "\r\n" +
                Localizer.Translate("prog_size", p.Version, Math.Max(1L, (p.Size + 512L * 1024) / (1024 * 1024)));
        else
            tDesc.Text = Localizer.Translate("cat_line", n.Text, n.Nodes.Count, n.Nodes.Cast<TreeNode>().Count(x => x.Checked));
    }

    // --- Installieren --------------------------------------------------

    void Install(Options o)
    {
        // A machine install without admin rights hands the answers to an elevated copy; if that
        // starts, this window counts as finished and closes without asking.
        if (o.Mode == Mode.Machine && !Sys.IsAdmin())
        {
            if (Elevate(o)) { finished = true; Close(); }
            return;
        }
        // Running copies of the program from the target folder are stopped only after the user
        // confirms; No is the default and cancels the install.
        List<Process> runs = Sys.RunningNorderen(o.Dir);
        if (runs.Count > 0)
        {
            if (MessageBox.Show(this, Localizer.Translate("running"), TitleBase,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;
            Sys.Kill(runs);
        }

        opt.Mode = o.Mode; opt.Dir = o.Dir; opt.StartAfter = o.StartAfter;
        busy = true;
        // All navigation is hidden; Cancel stays visible, but OnClosing refuses while busy.
        Buttons(false, false, false);
        bBack.Visible = bNext.Visible = false;
        tLog.Text = "";
        bar.Value = 0;
        Show(pProgress, Localizer.Translate("h_progress"));

        Installer inst = new Installer();
        // Starts outside any ten-percent band so the first known percentage is always spoken.
        int lastSaid = -100;
        // The installer may report from its worker thread, so every update is marshalled onto the
        // UI thread.
        inst.Progress = (text, pct) => BeginInvoke(new Action(() =>
        {
            Program.Log(text);
            // Negative percentages mean unknown progress and switch the bar to marquee; known
            // values are clamped to 0-100.
            if (pct >= 0) { bar.Style = ProgressBarStyle.Continuous; bar.Value = Math.Max(0, Math.Min(100, pct)); }
            else bar.Style = ProgressBarStyle.Marquee;
            // Whether this text differs from the line already at the end of the log; only new text
            // may be spoken.
            bool fresh = !tLog.Text.EndsWith(text + "\r\n");
            // Zaehlstand in der letzten Zeile aktualisieren
            List<string> lines = tLog.Lines.ToList();
            // The trailing CRLF leaves an empty last element, which is dropped before comparing.
            if (lines.Count > 0 && lines[lines.Count - 1] == "") lines.RemoveAt(lines.Count - 1);
            // A message from the same step replaces the last line instead of adding one, e.g.
            // Download: 4/10 overwrites Download: 3/10.
            if (lines.Count > 0 && SameStep(lines[lines.Count - 1], text)) lines[lines.Count - 1] = text;
            else lines.Add(text);
            tLog.Text = string.Join("\r\n", lines.ToArray()) + "\r\n";
            // The window title carries the percentage when it is known.
            Text = Localizer.Translate("h_progress") + (pct >= 0 ? " " + pct + " %" : "") + " - " + TitleBase;

            // Speech is limited to one announcement per ten-percent band, e.g. 23 after 17 is
            // spoken, 27 after 23 is not; unknown progress (negative) is always spoken when new.
            // lastSaid starts at -100, and goes back to it after unknown progress, so the next
            // known value is always in a new band.
            if (fresh && (pct < 0 || pct / 10 != lastSaid / 10)) { lastSaid = pct < 0 ? -100 : pct; Say(text); }
        }));

        new Thread(() =>
        {
            string err = null;
            // Any exception, setup-specific or not, ends the run with its message as the error.
            try { inst.Run(o); }
            catch (SetupException ex) { err = ex.Message; }
            catch (Exception ex) { err = ex.Message; }
            BeginInvoke(new Action(() => Installed(o, inst, err)));
        }) { IsBackground = true }.Start();
    }

    static bool SameStep(string a, string b)
    {
        // Both texts need a colon at the same position greater than zero and the same text before
        // it; a: x and ab: x differ, and a leading colon never matches.
        int i = a.IndexOf(':'), j = b.IndexOf(':');
        return i > 0 && i == j && a.Substring(0, i) == b.Substring(0, j);
    }

    void Installed(Options o, Installer inst, string err)
    {
        busy = false;
        // Failure shows the result page with Back and Cancel but no Finish or start box; Back then
        // returns to the summary or welcome page.
        if (err != null)
        {
            Program.Log("FEHLER " + err);
            Buttons(false, false, true);
            bFinish.Visible = false;
            bCancel.Visible = true;
            bBack.Visible = true;
            cStart.Visible = false;
            pDone.Explain.Text = Localizer.Translate("failed", err);
            Show(pDone, Localizer.Translate("h_failed"));
            Say(Localizer.Translate("h_failed"));
            return;
        }
        // Falls back to 4 when the installer reports an empty version.
        string version = inst.Version != "" ? inst.Version : "4";
        string txt = Localizer.Translate("done", version, o.Dir);
        if (o.Mode == Mode.Portable) txt += Localizer.Translate("done_portable");
        // Added when more programs were chosen than failed, e.g. three chosen and one failed gives
        // both the success and the failure sentence.
        if (o.Programs.Count > inst.Failed.Count) txt += Localizer.Translate("done_progs");
        if (inst.Failed.Count > 0)
            txt += Localizer.Translate("done_failed", string.Join(", ", inst.Failed.ToArray()));
        txt += Localizer.Translate("done_end");
        pDone.Explain.Text = txt;
        cStart.Visible = true;
        cStart.Checked = true;
        Buttons(false, false, true);
        bBack.Visible = false;
        // Enter now finishes; on this page OnClosing also lets the window close without asking.
        AcceptButton = bFinish;
        opt.Dir = o.Dir;
        Show(pDone, Localizer.Translate("h_done"));
    }

    /// <summary>Antworten in eine Datei legen und den erhoehten Helfer starten.</summary>
    bool Elevate(Options o)
    {
        // A GUID makes the temporary answers file unique; its path goes to the elevated copy after
        // /run.
        string f = Path.Combine(Path.GetTempPath(), "BrivaTia-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(f, o.ToJson(), Encoding.UTF8);
        try
        {
            // The runas verb needs UseShellExecute and asks for elevation; declining the prompt
            // throws, which lands in the catch below.
            Process.Start(new ProcessStartInfo(Application.ExecutablePath, "/run \"" + f + "\"")
            { Verb = "runas", UseShellExecute = true });
            Say(Localizer.Translate("elevated_running"));
            return true;
        }
        catch (Exception)
        {
            // The answers file is removed when no elevated copy started; a failed delete is
            // ignored.
            try { File.Delete(f); } catch { }
            Error(Localizer.Translate("elevate_failed"));
            return false;
        }
    }

    /// <summary>Fertig: Programm starten und schliessen.</summary>
    void Finish()
    {
        // Launching happens only after success, when the start box is visible and checked and a
        // folder is known.
        if (cStart.Visible && cStart.Checked && !string.IsNullOrEmpty(opt.Dir))
        {
            string exe = Path.Combine(opt.Dir, "Norderen4.exe");
            try
            {
                if (Sys.IsAdmin()) Process.Start("explorer.exe", "\"" + exe + "\"");
                else Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = opt.Dir, UseShellExecute = true });
            }
            catch { /* nicht fatal */ }
        }
        busy = false;
        // Marks the form finished so OnClosing lets it close without asking.
        finished = true;
        Close();
    }

    void OnClosing(object sender, FormClosingEventArgs e)
    {
        // After Finish or on the result page the window closes without a question.
        if (finished || pDone.Panel.Visible) return;
        // While installing, every close is refused, whether by Cancel, Escape or the window frame.
        if (busy) { e.Cancel = true; return; }
        // Otherwise the user confirms cancelling; No is the default and keeps the window open.
        if (MessageBox.Show(this, Localizer.Translate("cancel_q"), TitleBase,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            e.Cancel = true;
    }

    void Error(string text)
    {
        MessageBox.Show(this, text, TitleBase, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }
}
