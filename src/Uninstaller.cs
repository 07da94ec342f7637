/*
 * Provides a paged, screen-reader-friendly window base and a routine that removes an installed
 * program. BaseForm stacks a heading, a body holding page panels and a row of buttons, plus a live
 * label beneath them. Subclasses build pages with MakePage and buttons with MakeButton, switch
 * pages with Show and announce status with Say. Uninstaller.Run deletes the shortcuts, the startup
 * entry, the program folder and the chosen user data, then the uninstall registry key. It collects
 * in Problems the paths it failed to delete or left in place, plus a message if the key could not
 * be removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace BrivaTia
{
	/// <summary>
	/// MakePage fills Key, Panel and Explain, and leaves First null.
	/// </summary>
	class Page
	{
		public string Key;
		public System.Windows.Forms.TableLayoutPanel Panel;
		public System.Windows.Forms.TextBox Explain;
		public System.Windows.Forms.Control First;
	}

	/// <summary>نافذة أساس بصفحات واضحة، يتحدّث عنوان الصفحة
	/// (فيقرأه قارئ الشاشة) وتُعلَن العناوين حيّةً.</summary>
	abstract class BaseForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Show puts this after the page heading in the window caption: heading "Done" gives "Done
		/// - " followed by this value.
		/// </summary>
		protected abstract string TitleBase { get; }

		protected readonly System.Windows.Forms.Label heading = new System.Windows.Forms.Label();
		protected readonly System.Windows.Forms.Panel body = new System.Windows.Forms.Panel();
		protected readonly System.Windows.Forms.FlowLayoutPanel buttons = new System.Windows.Forms.FlowLayoutPanel();
		protected readonly System.Windows.Forms.Label live = new System.Windows.Forms.Label();

		protected BaseForm()
		{
			Font = new System.Drawing.Font("Segoe UI", 10);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(720, 600);
			MinimumSize = new System.Drawing.Size(560, 480);
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

			// Heading and button rows size to their content and the body takes all remaining
			// height, so the buttons stay at the bottom at any window size down to MinimumSize.
			var root = new System.Windows.Forms.TableLayoutPanel { Dock = System.Windows.Forms.DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new System.Windows.Forms.Padding(12) };
			root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100));
			root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			heading.Font = new System.Drawing.Font("Segoe UI", 14, System.Drawing.FontStyle.Bold);
			heading.AutoSize = true;
			heading.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
			body.Dock = System.Windows.Forms.DockStyle.Fill;
			// With right-to-left flow, the first button added sits at the right edge and later
			// ones line up to its left.
			buttons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			buttons.Dock = System.Windows.Forms.DockStyle.Fill;
			buttons.AutoSize = true;
			live.AutoSize = true;
			live.Visible = true;
			root.Controls.Add(heading, 0, 0);
			root.Controls.Add(body, 0, 1);
			root.Controls.Add(buttons, 0, 2);
			Controls.Add(root);
			Controls.Add(live);
			// The live label is added to the form, not to root, and pushed under the docked
			// layout. It keeps its text for screen readers without covering the visible controls.
			live.SendToBack();
		}

		/// <summary>
		/// Creates a hidden page whose first row is a 200-pixel explanation box. Callers add
		/// further controls to p.Panel and reveal the page with Show.
		/// </summary>
		protected Page MakePage(string key, string text)
		{
			var p = new Page { Key = key };
			p.Panel = new System.Windows.Forms.TableLayoutPanel { Dock = System.Windows.Forms.DockStyle.Fill, ColumnCount = 1, AutoScroll = true, Visible = false };
			p.Panel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100));
			// The Window back colour stops the read-only box turning grey, and TabStop lets
			// keyboard users reach it.
			p.Explain = new System.Windows.Forms.TextBox { Multiline = true, ReadOnly = true, ScrollBars = System.Windows.Forms.ScrollBars.Vertical, WordWrap = true, Text = text, Dock = System.Windows.Forms.DockStyle.Fill, TabStop = true, BackColor = System.Drawing.SystemColors.Window, AccessibleName = Localizer.Translate("explain") };
			p.Panel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 200));
			p.Panel.Controls.Add(p.Explain);
			body.Controls.Add(p.Panel);
			return p;
		}

		protected System.Windows.Forms.Button MakeButton(string key, EventHandler click)
		{
			var b = new System.Windows.Forms.Button { Text = Localizer.Translate(key), AutoSize = true, MinimumSize = new System.Drawing.Size(120, 34), Margin = new System.Windows.Forms.Padding(6, 6, 0, 0) };
			b.Click += click;
			return b;
		}

		/// <summary>
		/// Hides every control in body, not only pages, before showing p. The caret is collapsed at
		/// the start and focus is moved there, so reading begins at the top of the explanation.
		/// </summary>
		protected void Show(Page p, string headingText)
		{
			foreach (System.Windows.Forms.Control c in body.Controls) c.Visible = false;
			heading.Text = headingText;
			Text = headingText + " - " + TitleBase;
			p.Panel.Visible = true;
			p.Explain.SelectionStart = 0;
			p.Explain.SelectionLength = 0;
			p.Explain.Focus();
		}

		protected void Say(string text)
		{
			live.Text = text;
			// Notification failures are ignored. The text still stays in the live label for screen
			// readers to read. The call sits in a lambda of its own, so that a Windows Forms that
			// lacks it (Mono) fails when the lambda is compiled, inside the try, not when Say is.
			try { new Action(() => live.AccessibilityObject.RaiseAutomationNotification(System.Windows.Forms.Automation.AutomationNotificationKind.Other, System.Windows.Forms.Automation.AutomationNotificationProcessing.ImportantMostRecent, text)).Invoke(); } catch { }
		}
	}

	/// <summary>يزيل ملفات البرنامج واختصاراته وما يختاره المستخدم من بياناته.</summary>
	class Uninstaller
	{
		public List<string> Problems = new List<string>();
		/// <summary>
		/// Folders under the user home, removed only when cache is set and settings is not.
		/// </summary>
		static readonly string[] CacheDirs = { "rendercache", "remotecache", "spotify_cache", "tmp", "yt-dlp-dir" };
		/// <summary>
		/// Patterns matched by Directory.GetFiles in the top level of home only; subfolders are not
		/// searched.
		/// </summary>
		static readonly string[] CacheFiles = { "*.log", "voices.json", "norderen4-update.*" };

		/// <summary>
		/// machine selects HKLM and the all-users Start Menu and desktop folders. When settings is
		/// set the whole home folder goes, so progs and cache are ignored.
		/// </summary>
		public void Run(string dir, bool machine, bool cache, bool progs, bool settings, bool docs)
		{
			string startMenu = null, desktop = null;
			var root = machine ? Registry.LocalMachine : Registry.CurrentUser;
			// Shortcut paths stored in the uninstall key win. A missing key or value leaves them
			// null for the defaults below, and registry errors are ignored.
			try { using (var k = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Norderen4")) { if (k != null) { startMenu = k.GetValue("NorderenStartMenu") as string; desktop = k.GetValue("NorderenDesktop") as string; } } } catch { }
			if (string.IsNullOrEmpty(startMenu)) startMenu = Path.Combine(Environment.GetFolderPath(machine ? Environment.SpecialFolder.CommonPrograms : Environment.SpecialFolder.Programs), "Norderen 4.lnk");
			if (string.IsNullOrEmpty(desktop)) desktop = Path.Combine(Environment.GetFolderPath(machine ? Environment.SpecialFolder.CommonDesktopDirectory : Environment.SpecialFolder.DesktopDirectory), "Norderen 4.lnk");
			foreach (var f in new[] { startMenu, desktop }) TryDelete(f);
			// The startup entry is always read under HKCU, whatever machine is. It is removed only
			// when its command contains dir, ignoring case, so an entry that points elsewhere
			// stays.
			try { using (var run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true)) { var v = run == null ? null : run.GetValue("Norderen4") as string; if (v != null && v.IndexOf(dir, StringComparison.OrdinalIgnoreCase) >= 0) run.DeleteValue("Norderen4", false); } } catch { }
			// The program folder is removed only when it holds Norderen4.exe and Sys.Forbidden
			// rejects it. Otherwise it is left in place and listed in Problems. An empty or
			// missing dir falls through to TryDeleteDir, which returns without doing anything.
			if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir) && (Sys.Forbidden(dir) || !File.Exists(Path.Combine(dir, "Norderen4.exe")))) Problems.Add(dir);
			else TryDeleteDir(dir);
			string home = Sys.UserHome();
			if (settings) TryDeleteDir(home);
			else {
				// For each subfolder of home\programs whose name does not start with a dot, the
				// same-named folder directly under home is deleted; programs\abc leads to
				// home\abc. Then programs itself is deleted.
				if (progs && Directory.Exists(Path.Combine(home, "programs"))) { foreach (var d in Directory.GetDirectories(Path.Combine(home, "programs"))) { var n = Path.GetFileName(d); if (n.StartsWith(".")) continue; var p = Path.Combine(home, n); if (Directory.Exists(p)) TryDeleteDir(p); } TryDeleteDir(Path.Combine(home, "programs")); }
				if (cache && Directory.Exists(home)) { foreach (var c in CacheDirs) TryDeleteDir(Path.Combine(home, c)); foreach (var p in CacheFiles) foreach (var f in Directory.GetFiles(home, p)) TryDelete(f); }
			}
			if (docs) TryDeleteDir(Sys.Documents());
			// The key is deleted after the files. A failure records the exception message rather
			// than a path, and false means an absent key raises nothing.
			try { root.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Norderen4", false); } catch (Exception x) { Problems.Add(x.Message); }
		}

		/// <summary>
		/// A missing file is skipped; any delete error records its path.
		/// </summary>
		void TryDelete(string f) { try { if (File.Exists(f)) File.Delete(f); } catch (Exception) { Problems.Add(f); } }
		void TryDeleteDir(string d)
		{
			if (string.IsNullOrEmpty(d) || !Directory.Exists(d)) return;
			// Four tries with 700 ms pauses, about 2.1 s of waiting, so a folder held briefly by
			// another process can still be removed.
			for (int i = 0; i < 4; i++)
			{
				try { Directory.Delete(d, true); return; } catch (Exception) { Thread.Sleep(700); }
			}
			Problems.Add(d);
		}
	}
}
