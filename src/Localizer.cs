/*
 * Holds every user-facing string of the setup and uninstaller in a German and an English form and
 * hands them out by key. The static constructor fills one dictionary that maps each key to a
 * two-element array, with German at index 0 and English at index 1. The language is chosen once
 * from the UI culture when the class is first used. Translate looks up a key, falls back to the
 * key itself, and runs string.Format only when it gets arguments. YesNo, OnOff and Plain are thin
 * wrappers over Translate, and Lang passes the same language choice to the catalog request as a
 * query value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BrivaTia {

    // The setup speaks the language the computer uses: German when the interface language
    // is German, otherwise English. A key that is missing falls back to the key itself.
    internal static class Localizer {
        /// <summary>
        /// The setup's own version string, kept apart from the Norderen version that the download
        /// texts fill in.
        /// </summary>
        public const string Version = "1.0";

        /// <summary>
        /// Set once in the static constructor when the class is first touched, so a later change of
        /// CurrentUICulture in the running process does not switch the language. Translate reads it
        /// to pick the array slot, and Lang reads it to pick the catalog language, so the two
        /// always agree.
        /// </summary>
        public static readonly bool IsGerman;
        /// <summary>
        /// Maps each key to {German, English}. Every array needs at least two elements, or an
        /// English lookup would throw IndexOutOfRangeException; every entry below has exactly two.
        /// Keys are case-sensitive because the dictionary uses the default string comparer.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts;

        // The language key for this computer (de-de or en-us).
        public static string Lang { get { return IsGerman ? "de-de" : "en-us"; } }

        // The translated text for a key, with "{0}" etc. filled in.
        public static string Translate(string key, params object[] args) {
            string[] v;
            // On a miss the key itself becomes the text, so a mistyped key shows up on screen as
            // the raw key instead of throwing. For example, Translate("b_nxt") returns "b_nxt".
            string f = Texts.TryGetValue(key, out v) ? v[IsGerman ? 0 : 1] : key;
            // Formatting runs only when arguments are given, so a text fetched without them keeps
            // its placeholders literally: Translate("dir") ends in "{0} megabytes. {1}". With
            // arguments, string.Format throws FormatException if a placeholder index has no
            // matching argument, and it ignores extra arguments. It formats numbers with the
            // current culture, not with IsGerman.
            return args.Length > 0 ? string.Format(f, args) : f;
        }

        /// <summary>
        /// Returns the bool as a word in the chosen language. For example, Translate("s_desktop",
        /// YesNo(false)) gives "Desktop shortcut: no" in English and "Verknüpfung auf dem Desktop:
        /// nein" in German.
        /// </summary>
        public static string YesNo(bool b) { return Translate(b ? "yes" : "no"); }
        /// <summary>
        /// Same as YesNo for on and off: Translate("s_sr", OnOff(true)) gives "Screen reader mode:
        /// on" or "Screenreader-Modus: an".
        /// </summary>
        public static string OnOff(bool b) { return Translate(b ? "on" : "off"); }

        // A label without the accelerator "&".
        public static string Plain(string key) { return Translate(key).Replace("&", ""); }

        /// <summary>
        /// Runs once, before the first access to any member. Dictionary.Add throws
        /// ArgumentException on a repeated key, and any exception here leaves the type unusable:
        /// every later access to Localizer then throws TypeInitializationException. For that reason
        /// each key below must appear only once.
        /// </summary>
        static Localizer() {
            // Compares only the two-letter language, so every German culture (de-DE, de-AT, de-CH
            // and others) selects German. Every other language, including the invariant culture,
            // gets English.
            IsGerman = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";
            var t = new Dictionary<string, string[]>();

            // The setup window and the wizard pages.
            t.Add("title", new string[] { "Norderen 4 installieren", "Install Norderen 4" });
            // Arguments are the current step, the total number of steps and the page heading, for
            // example "Step 2 of 5: Installation folder".
            t.Add("step", new string[] { "Schritt {0} von {1}: {2}", "Step {0} of {1}: {2}" });
            // Keys starting with h_ are page headings without access keys, so they can go straight
            // into the third argument of the step text.
            t.Add("h_welcome", new string[] { "Willkommen", "Welcome" });
            // Has no placeholders and is shown as is. The button names it quotes are the b_quick
            // and b_more labels with their & removed.
            t.Add("welcome", new string[] {
                "Willkommen bei Norderen 4! Dieses Programm installiert Norderen auf diesem Computer.\r\n\r\n" +
                "\"Jetzt installieren\" lädt die neueste Fassung von updates.example, prüft sie und installiert " +
                "sie mit den üblichen Einstellungen: nur für dich, ohne Administratorrechte, mit einem " +
                "Eintrag im Startmenü und einer Verknüpfung auf dem Desktop. Danach startet Norderen.\r\n\r\n" +
                "Unter \"Weitere Optionen\" kannst du vorher auf mehreren Seiten festlegen, wie und wohin " +
                "Norderen installiert wird (auch portabel, zum Beispiel für einen USB-Stick), welche Norderen-Programme " +
                "gleich mitkommen, und ob Norderen über deinen Screenreader sprechen soll.\r\n\r\n" +
                "Mit Tab wechselst du zu den Knöpfen.",
                "Welcome to Norderen 4! This program installs Norderen on this computer.\r\n\r\n" +
                "\"Install now\" downloads the latest version from updates.example, checks it and installs it " +
                "with the usual settings: just for you, without administrator rights, with an entry in the " +
                "Start menu and a shortcut on the desktop. Then Norderen starts.\r\n\r\n" +
                "Under \"More options\" you can decide on several pages how and where Norderen is installed " +
                "(also portable, for example for a USB stick), which Norderen programs come along right away, " +
                "and whether Norderen should speak through your screen reader.\r\n\r\n" +
                "Press Tab to get to the buttons."
            });
            // Starts with a blank line and takes the install folder as {0}. Appending
            // Translate("welcome_existing", folder) to the welcome text therefore makes it a
            // separate paragraph.
            t.Add("welcome_existing", new string[] {
                "\r\n\r\nNorderen 4 ist auf diesem Computer schon installiert, im Ordner {0}. Eine Installation an " +
                "derselben Stelle bringt es auf den neuesten Stand; deine Einstellungen und Programme bleiben erhalten.",
                "\r\n\r\nNorderen 4 is already installed on this computer, in the folder {0}. Installing to the same " +
                "place brings it up to date; your settings and programs stay."
            });
            // Button labels keep the & before their access letter. Plain strips every &, for
            // example "&Jetzt installieren" becomes "Jetzt installieren", which also removes any
            // literal & a text might contain.
            t.Add("b_quick", new string[] { "&Jetzt installieren", "&Install now" });
            t.Add("b_more", new string[] { "&Weitere Optionen", "&More options" });
            t.Add("b_back", new string[] { "&Zurück", "&Back" });
            t.Add("b_next", new string[] { "&Weiter", "&Next" });
            t.Add("b_install", new string[] { "&Installieren", "&Install" });
            // The access letters are set per language and can differ between them: the German
            // label uses c in Abbre&chen, the English one C in &Cancel.
            t.Add("b_cancel", new string[] { "Abbre&chen", "&Cancel" });
            t.Add("b_finish", new string[] { "&Fertig", "&Finish" });
            t.Add("b_browse", new string[] { "&Durchsuchen...", "&Browse..." });
            t.Add("b_all", new string[] { "&Alle ankreuzen", "Check &all" });
            // The two check buttons use different access letters in each language: A and K in
            // German, a and o in English.
            t.Add("b_none", new string[] { "&Keine ankreuzen", "Check n&one" });
            // Has no & and so reads the same with or without Plain.
            t.Add("explain", new string[] { "Erklärung", "Explanation" });

            t.Add("h_mode", new string[] { "Art der Installation", "Type of installation" });
            // Describes the three choices in the same order as the r_user, r_machine and
            // r_portable labels that follow.
            t.Add("mode", new string[] {
                "Wie soll Norderen installiert werden? Mit Tab kommst du zu den drei Möglichkeiten, mit den " +
                "Pfeiltasten wählst du eine aus.\r\n\r\n" +
                "Nur für mich: Norderen wird für dein Windows-Benutzerkonto installiert. Dafür braucht es keine " +
                "Administratorrechte, und Norderen aktualisiert sich selbst. Das ist für fast alle die richtige Wahl.\r\n\r\n" +
                "Für alle Benutzer dieses Computers: Norderen kommt in den Ordner Programme und steht allen " +
                "Benutzerkonten zur Verfügung. Windows fragt dafür nach Administratorrechten. Norderen kann sich " +
                "dann nicht selbst aktualisieren; ein Update installierst du, indem du diesen Installer erneut " +
                "ausführst. Einstellungen und Programme hat trotzdem jeder Benutzer für sich.\r\n\r\n" +
                "Portabel: Norderen kommt in einen Ordner deiner Wahl, zum Beispiel auf einen USB-Stick, und " +
                "hinterlässt nichts in Windows: keine Verknüpfungen, keinen Eintrag in den installierten Apps, " +
                "und alle Einstellungen, Programme und Aufnahmen liegen im Norderen-Ordner. So nimmst du Norderen " +
                "samt allem auf einen anderen Computer mit. Zum Entfernen löschst du einfach den Ordner.",
                "How should Norderen be installed? Press Tab to get to the three choices, use the arrow keys to " +
                "pick one.\r\n\r\n" +
                "Just for me: Norderen is installed for your Windows user account. This needs no administrator " +
                "rights, and Norderen updates itself. This is the right choice for almost everyone.\r\n\r\n" +
                "For all users of this computer: Norderen goes into the Program Files folder and is available to " +
                "all user accounts. Windows asks for administrator rights. Norderen cannot update itself then; " +
                "to install an update, run this installer again. Every user still has their own settings and " +
                "programs.\r\n\r\n" +
                "Portable: Norderen goes into a folder of your choice, for example on a USB stick, and leaves " +
                "nothing in Windows: no shortcuts, no entry in the installed apps, and all settings, programs " +
                "and recordings stay in the Norderen folder. This way you take Norderen with everything to another " +
                "computer. To remove it, just delete the folder."
            });
            // The three radio labels use the access letters m, a and p in both languages.
            t.Add("r_user", new string[] { "Nur für &mich (empfohlen, ohne Administratorrechte)", "Just for &me (recommended, without administrator rights)" });
            t.Add("r_machine", new string[] { "Für &alle Benutzer dieses Computers (Administratorrechte nötig)", "For &all users of this computer (administrator rights needed)" });
            t.Add("r_portable", new string[] { "&Portabel, zum Beispiel für einen USB-Stick", "&Portable, for example for a USB stick" });

            t.Add("h_dir", new string[] { "Installationsordner", "Installation folder" });
            // {0} is the size in megabytes. {1} comes last after a space, so it can take a whole
            // sentence such as the dir_free text; an empty string there leaves a trailing space.
            t.Add("dir", new string[] {
                "In diesen Ordner kommt Norderen. Der Vorschlag passt in den meisten Fällen. Du kannst einen " +
                "anderen Pfad eintippen oder mit \"Durchsuchen\" einen Ordner wählen. Ist der gewählte Ordner " +
                "nicht leer und enthält kein Norderen, legt der Installer darin einen Unterordner \"Norderen 4\" an.\r\n\r\n" +
                "Norderen braucht etwa {0} Megabyte. {1}",
                "Norderen goes into this folder. The suggestion fits in most cases. You can type another path or " +
                "choose a folder with \"Browse\". If the chosen folder is not empty and contains no Norderen, the " +
                "installer creates a subfolder \"Norderen 4\" in it.\r\n\r\n" +
                "Norderen needs about {0} megabytes. {1}"
            });
            // {0} is the drive and {1} the free megabytes. For example, Translate("dir_free",
            // "D:\\", 512) gives "Drive D:\ has 512 megabytes free."
            t.Add("dir_free", new string[] { "Auf dem Laufwerk {0} sind {1} Megabyte frei.", "Drive {0} has {1} megabytes free." });
            t.Add("l_dir", new string[] { "&Installationsordner", "&Installation folder" });
            t.Add("browse_title", new string[] { "Ordner für Norderen wählen", "Choose a folder for Norderen" });

            t.Add("h_progs", new string[] { "Norderen-Programme", "Norderen programs" });
            t.Add("progs", new string[] {
                "Norderen-Programme sind Zusatzprogramme, zum Beispiel Norderen WhatsApp, Telegram, Office oder " +
                "Spiele. Was du hier ankreuzt, lädt der Installer gleich mit, und Norderen richtet es beim " +
                "ersten Start ein. Alles lässt sich auch später in Norderen unter \"Programme und Updates " +
                "herunterladen\" installieren oder entfernen; du musst hier also nichts auswählen.\r\n\r\n" +
                "Die Liste ist ein Baum: Mit Pfeil hoch und runter gehst du durch die Kategorien, mit Pfeil " +
                "rechts klappst du eine Kategorie auf, mit Pfeil links wieder zu. Die Leertaste kreuzt ein " +
                "Programm an oder ab; bei einer Kategorie gilt das für alle Programme darin. Im Feld darunter " +
                "steht die Beschreibung des gewählten Programms.",
                "Norderen programs are add-ons, for example Norderen WhatsApp, Telegram, Office or games. What you " +
                "check here is downloaded right away, and Norderen sets it up when it starts for the first time. " +
                "Everything can also be installed or removed later in Norderen under \"Download programs and " +
                "updates\", so you do not have to choose anything here.\r\n\r\n" +
                "The list is a tree: arrow up and down move through the categories, arrow right opens a " +
                "category, arrow left closes it. The space bar checks or unchecks a program; on a category it " +
                "applies to all programs in it. The field below shows the description of the selected program."
            });
            // The tree label uses p as its access letter in both languages, matching the
            // "programs" wording in the progs help text.
            t.Add("l_tree", new string[] { "Norderen-&Programme", "Norderen &programs" });
            t.Add("l_desc", new string[] { "Beschreibung", "Description" });
            t.Add("loading", new string[] { "Die Liste der Programme wird geladen...", "Loading the list of programs..." });
            // {0} is the reason the list failed to load. It sits right before a full stop, so a
            // reason that ends with its own full stop shows two.
            t.Add("catalog_err", new string[] {
                "Die Liste der Programme ließ sich nicht laden: {0}. Du kannst trotzdem weitermachen und " +
                "Programme später in Norderen installieren.",
                "The list of programs could not be loaded: {0}. You can still go on and install programs " +
                "later in Norderen."
            });
            // {0} is the category title, {1} the number of programs and {2} the number checked.
            // For example, Translate("cat_line", "Games", 12, 3) gives "Category Games: 12
            // programs, 3 of them checked."
            t.Add("cat_line", new string[] { "Kategorie {0}: {1} Programme, davon {2} angekreuzt.", "Category {0}: {1} programs, {2} of them checked." });
            // {0} is the version string and {1} the size in megabytes.
            t.Add("prog_size", new string[] { "Version {0}, {1} Megabyte.", "Version {0}, {1} megabytes." });
            t.Add("checked_n", new string[] { "{0} Programme angekreuzt.", "{0} programs checked." });

            t.Add("h_settings", new string[] { "Einstellungen", "Settings" });
            // The c_ labels below name the options described here in the same order: screen reader
            // mode, Start menu entry, desktop shortcut and automatic start.
            t.Add("settings", new string[] {
                "Diese Einstellungen gelten ab dem ersten Start. Alles lässt sich später in Norderen ändern.\r\n\r\n" +
                "Screenreader-Modus: Normalerweise spricht Norderen mit einer eigenen Stimme. Im Screenreader-Modus " +
                "spricht Norderen stattdessen über deinen laufenden Screenreader, zum Beispiel NVDA oder JAWS, " +
                "mit dessen Stimme und Einstellungen. Der Modus ist noch neu. Läuft beim Start von Norderen kein " +
                "Screenreader, spricht Norderen wieder selbst.\r\n\r\n" +
                "Verknüpfungen: Norderen bekommt einen Eintrag im Startmenü und, wenn du willst, eine Verknüpfung " +
                "auf dem Desktop.\r\n\r\n" +
                "Automatisch starten: Norderen startet, sobald du dich bei Windows anmeldest.",
                "These settings apply from the first start on. Everything can be changed later in Norderen.\r\n\r\n" +
                "Screen reader mode: normally Norderen speaks with its own voice. In screen reader mode Norderen " +
                "speaks through your running screen reader instead, for example NVDA or JAWS, with its voice " +
                "and settings. The mode is still new. If no screen reader is running when Norderen starts, Norderen " +
                "speaks by itself again.\r\n\r\n" +
                "Shortcuts: Norderen gets an entry in the Start menu and, if you like, a shortcut on the desktop.\r\n\r\n" +
                "Start automatically: Norderen starts as soon as you sign in to Windows."
            });
            // Starts with a blank line, so appending it to the settings text puts it in a
            // paragraph of its own.
            t.Add("settings_portable", new string[] {
                "\r\n\r\nBei einer portablen Installation gibt es keine Verknüpfungen und keinen automatischen Start.",
                "\r\n\r\nA portable installation has no shortcuts and no automatic start."
            });
            t.Add("c_sr", new string[] { "Norderen spricht über meinen &Screenreader (Screenreader-Modus)", "Norderen speaks through my &screen reader (screen reader mode)" });
            t.Add("c_startmenu", new string[] { "Eintrag im S&tartmenü", "Entry in the S&tart menu" });
            t.Add("c_desktop", new string[] { "Verknüpfung auf dem &Desktop", "Shortcut on the &desktop" });
            t.Add("c_autostart", new string[] { "Norderen beim Anmelden an Windows &automatisch starten", "Start Norderen &automatically when signing in to Windows" });

            t.Add("h_summary", new string[] { "Zusammenfassung", "Summary" });
            // Ends with a line break, so lines built from the s_ keys can follow directly, each on
            // its own line.
            t.Add("summary", new string[] {
                "Bitte prüfe deine Angaben. Mit \"Installieren\" geht es los, mit \"Zurück\" kannst du noch etwas ändern.\r\n",
                "Please check your choices. \"Install\" starts the installation, \"Back\" lets you change something.\r\n"
            });
            // {0} takes one of the m_ phrases, for example Translate("s_mode",
            // Translate("m_portable")) gives "Type: portable".
            t.Add("s_mode", new string[] { "Art: {0}", "Type: {0}" });
            t.Add("s_dir", new string[] { "Ordner: {0}", "Folder: {0}" });
            // {0} takes the list of chosen programs, or the s_none word when nothing is checked.
            t.Add("s_progs", new string[] { "Norderen-Programme: {0}", "Norderen programs: {0}" });
            t.Add("s_none", new string[] { "keine", "none" });
            t.Add("s_sr", new string[] { "Screenreader-Modus: {0}", "Screen reader mode: {0}" });
            t.Add("s_startmenu", new string[] { "Eintrag im Startmenü: {0}", "Start menu entry: {0}" });
            t.Add("s_desktop", new string[] { "Verknüpfung auf dem Desktop: {0}", "Desktop shortcut: {0}" });
            t.Add("s_autostart", new string[] { "Automatisch starten: {0}", "Start automatically: {0}" });
            // These four entries are the words YesNo and OnOff return. The German ones are
            // lowercase so they read naturally after the colon in the s_ lines.
            t.Add("yes", new string[] { "ja", "yes" });
            t.Add("no", new string[] { "nein", "no" });
            t.Add("on", new string[] { "an", "on" });
            t.Add("off", new string[] { "aus", "off" });
            // These three are lowercase counterparts of the r_ choices, used as the value in the
            // s_mode line.
            t.Add("m_user", new string[] { "nur für mich", "just for me" });
            t.Add("m_machine", new string[] { "für alle Benutzer", "for all users" });
            t.Add("m_portable", new string[] { "portabel", "portable" });

            t.Add("h_progress", new string[] { "Installation läuft", "Installing" });
            t.Add("progress", new string[] {
                "Norderen wird installiert. Das dauert je nach Internetverbindung einige Minuten. Die " +
                "Fortschrittsanzeige folgt nach diesem Feld; der Screenreader meldet den Fortschritt auch von selbst.",
                "Norderen is being installed. Depending on the internet connection this takes a few minutes. " +
                "The progress bar follows this field; the screen reader also announces the progress by itself."
            });
            t.Add("l_bar", new string[] { "Fortschritt", "Progress" });
            t.Add("p_info", new string[] { "Suche nach der neuesten Fassung...", "Looking for the latest version..." });
            // {0} is the version being downloaded and {1} the percentage. For example,
            // Translate("p_download", "4.2", 37) ends in "4.2: 37 percent".
            t.Add("p_download", new string[] { "Lade Norderen {0} herunter: {1} Prozent", "Downloading Norderen {0}: {1} percent" });
            t.Add("p_verify", new string[] { "Prüfe den Download...", "Checking the download..." });
            // {0} is the extraction progress as a percentage.
            t.Add("p_extract", new string[] { "Installiere: {0} Prozent", "Installing: {0} percent" });
            // {0} is the name of the program being fetched.
            t.Add("p_prog", new string[] { "Lade das Programm {0} herunter...", "Downloading the program {0}..." });
            t.Add("p_links", new string[] { "Richte Verknüpfungen ein...", "Setting up shortcuts..." });
            t.Add("p_done", new string[] { "Fertig.", "Done." });

            t.Add("h_done", new string[] { "Fertig", "Done" });
            // {0} is the version and {1} the folder. The done_ texts that follow begin with a
            // space or a blank line, so they can be appended one after another to this sentence.
            t.Add("done", new string[] {
                "Norderen {0} ist installiert, im Ordner {1}.",
                "Norderen {0} is installed, in the folder {1}."
            });
            t.Add("done_portable", new string[] {
                " Starte Norderen mit Norderen4.exe in diesem Ordner. Zum Entfernen löschst du einfach den Ordner.",
                " Start Norderen with Norderen4.exe in this folder. To remove it, just delete the folder."
            });
            t.Add("done_progs", new string[] {
                " Die ausgewählten Norderen-Programme richtet Norderen beim ersten Start ein.",
                " Norderen sets up the selected programs when it starts for the first time."
            });
            // {0} is the list of programs that could not be downloaded; it stands before the
            // closing full stop.
            t.Add("done_failed", new string[] {
                " Diese Programme ließen sich nicht laden; du kannst sie später in Norderen installieren: {0}.",
                " These programs could not be downloaded; you can install them later in Norderen: {0}."
            });
            t.Add("done_end", new string[] { "\r\n\r\nViel Freude mit Norderen!", "\r\n\r\nEnjoy Norderen!" });
            // Check box on the last page to start Norderen right away.
            t.Add("c_start", new string[] { "Norderen jetzt &starten", "&Start Norderen now" });

            t.Add("h_failed", new string[] { "Installation fehlgeschlagen", "Installation failed" });
            // {0} is the error message, followed by a blank line and the hint to go back.
            t.Add("failed", new string[] {
                "Die Installation ist fehlgeschlagen: {0}\r\n\r\nAn Norderen auf diesem Computer hat sich dabei " +
                "nichts Wichtiges verändert. Du kannst es mit \"Zurück\" noch einmal versuchen.",
                "The installation failed: {0}\r\n\r\nNothing important about Norderen on this computer has " +
                "changed. You can try again with \"Back\"."
            });

            // Errors that stop the installation.
            t.Add("err_unavailable", new string[] {
                "Auf updates.example ist gerade keine Fassung für Windows verfügbar. Bitte später noch einmal versuchen.",
                "There is no version for Windows on updates.example right now. Please try again later."
            });
            // {0} is the network error, shown in parentheses.
            t.Add("err_net", new string[] {
                "updates.example ist nicht erreichbar ({0}). Ist der Computer mit dem Internet verbunden?",
                "updates.example cannot be reached ({0}). Is the computer connected to the internet?"
            });
            t.Add("err_sum", new string[] {
                "Der Download ist beschädigt, die Prüfsumme stimmt nicht. Bitte noch einmal versuchen.",
                "The download is damaged, the checksum does not match. Please try again."
            });
            // {0} is the folder and {1} the reason it cannot be written to.
            t.Add("err_write", new string[] {
                "In den Ordner {0} lässt sich nicht schreiben ({1}).",
                "Cannot write to the folder {0} ({1})."
            });
            // Error when the package lacks Norderen4.exe.
            t.Add("err_noexe", new string[] {
                "Im heruntergeladenen Paket fehlt Norderen4.exe.",
                "Norderen4.exe is missing from the downloaded package."
            });
            // {0} is the needed size and {1} the free space, both in megabytes like the dir text.
            t.Add("err_space", new string[] {
                "Auf dem Laufwerk ist nicht genug Platz: Norderen braucht etwa {0} Megabyte, frei sind {1}.",
                "There is not enough room on the drive: Norderen needs about {0} megabytes, {1} are free."
            });
            t.Add("err_dir", new string[] { "Bitte einen Installationsordner angeben.", "Please enter an installation folder." });
            // {0} is the reason the folder is refused, placed after the colon.
            t.Add("err_dirbad", new string[] {
                "In diesen Ordner kann Norderen nicht installiert werden: {0}",
                "Norderen cannot be installed into this folder: {0}"
            });
            // {0} is the chosen folder and {1} the subfolder "Norderen 4" inside it.
            t.Add("dir_sub", new string[] {
                "Der Ordner {0} ist nicht leer. Norderen kommt deshalb in den Unterordner {1}.",
                "The folder {0} is not empty. Norderen therefore goes into the subfolder {1}."
            });
            // Asked as a question, so it goes with a yes/no prompt. err_running is the text for
            // when Norderen is not closed.
            t.Add("running", new string[] {
                "Norderen 4 läuft noch. Zum Installieren muss es beendet werden. Jetzt beenden? Was gerade in " +
                "Norderen eingegeben, aber nicht gespeichert ist, geht dabei verloren.",
                "Norderen 4 is still running. It has to be closed for the installation. Close it now? Anything " +
                "typed in Norderen but not saved is lost."
            });
            // Error when Norderen 4 is still running.
            t.Add("err_running", new string[] {
                "Norderen 4 läuft noch. Bitte Norderen beenden und noch einmal versuchen.",
                "Norderen 4 is still running. Please close Norderen and try again."
            });
            t.Add("cancel_q", new string[] { "Die Installation abbrechen?", "Cancel the installation?" });
            t.Add("elevate_failed", new string[] {
                "Ohne Administratorrechte lässt sich Norderen nicht für alle Benutzer installieren. Wähle \"Nur " +
                "für mich\" oder bestätige die Nachfrage von Windows.",
                "Without administrator rights Norderen cannot be installed for all users. Choose \"Just for me\" " +
                "or confirm the Windows prompt."
            });
            t.Add("elevated_running", new string[] {
                "Die Installation läuft jetzt im Fenster mit Administratorrechten weiter.",
                "The installation now continues in the window with administrator rights."
            });

            // The uninstaller window.
            t.Add("u_title", new string[] { "Norderen 4 deinstallieren", "Uninstall Norderen 4" });
            // {0} is the program folder that is removed.
            t.Add("u_intro", new string[] {
                "Dieses Programm entfernt Norderen 4 von diesem Computer: die Programmdateien im Ordner {0}, die " +
                "Verknüpfungen und den automatischen Start.\r\n\r\nWas Norderen sonst auf dem Computer gespeichert " +
                "hat, bleibt erhalten, außer du kreuzt es unten an. Dann kannst du Norderen später wieder " +
                "installieren und machst genau dort weiter, wo du aufgehört hast. Norderen 3 und seine Daten " +
                "werden nicht angetastet.\r\n\r\nMit Tab wechselst du zu den Kontrollkästchen, die Leertaste " +
                "kreuzt an oder ab.",
                "This program removes Norderen 4 from this computer: the program files in the folder {0}, the " +
                "shortcuts and the automatic start.\r\n\r\nEverything else Norderen has stored on the computer " +
                "stays, unless you check it below. Then you can install Norderen again later and continue exactly " +
                "where you left off. Norderen 3 and its data are not touched.\r\n\r\nPress Tab to get to the check " +
                "boxes, the space bar checks or unchecks."
            });
            // The uninstall check boxes pick their access letters per language: Z and c here, p
            // and p for programs, E and s for settings, r and e for personal files.
            t.Add("u_cache", new string[] {
                "&Zwischenspeicher entfernen: vorberechnete Sprache, temporäre Dateien und Protokolle. Norderen " +
                "legt sie bei Bedarf neu an.",
                "Remove the &cache: pre-rendered speech, temporary files and logs. Norderen creates them again " +
                "when needed."
            });
            t.Add("u_progs", new string[] {
                "Installierte Norderen-&Programme samt ihren Daten entfernen, zum Beispiel Spielstände und die " +
                "Anmeldungen bei WhatsApp und Telegram.",
                "Remove installed Norderen &programs with their data, for example saved games and the " +
                "sign-ins to WhatsApp and Telegram."
            });
            // {0} is the settings folder.
            t.Add("u_settings", new string[] {
                "&Einstellungen und Anmeldedaten entfernen: deine Norderen-Anmeldung, KI-Zugänge, Anmeldungen im " +
                "Norderen-Browser und alle übrigen Einstellungen (Ordner {0}).",
                "Remove &settings and sign-in data: your Norderen sign-in, AI accounts, sign-ins in the Norderen " +
                "browser and all other settings (folder {0})."
            });
            // {0} is the folder with profiles and recordings.
            t.Add("u_docs", new string[] {
                "Pe&rsönliche Dateien entfernen: deine Profile und Aufnahmen im Ordner {0}.",
                "Remove p&ersonal files: your profiles and recordings in the folder {0}."
            });
            t.Add("u_go", new string[] { "&Deinstallieren", "&Uninstall" });
            t.Add("u_sure", new string[] { "Norderen 4 jetzt deinstallieren?", "Uninstall Norderen 4 now?" });
            // Begins with a space so it can follow u_sure directly. {0} takes the chosen u_w_
            // phrases, which are lowercase noun phrases; for example, with only the cache chosen
            // the sentence ends in "This also deletes: the cache."
            t.Add("u_sure_more", new string[] {
                " Dabei wird auch gelöscht: {0}. Das lässt sich nicht rückgängig machen.",
                " This also deletes: {0}. This cannot be undone."
            });
            t.Add("u_w_cache", new string[] { "der Zwischenspeicher", "the cache" });
            t.Add("u_w_progs", new string[] { "die Norderen-Programme samt Daten", "the Norderen programs with their data" });
            t.Add("u_w_settings", new string[] { "alle Einstellungen und Anmeldedaten", "all settings and sign-in data" });
            t.Add("u_w_docs", new string[] { "deine persönlichen Dateien", "your personal files" });
            t.Add("u_working", new string[] { "Norderen wird entfernt...", "Removing Norderen..." });
            t.Add("u_done", new string[] { "Norderen 4 ist deinstalliert.", "Norderen 4 has been uninstalled." });
            // {0} is what could not be deleted, after the colon.
            t.Add("u_partly", new string[] {
                "Norderen 4 ist deinstalliert, aber nicht alles ließ sich löschen: {0}",
                "Norderen 4 has been uninstalled, but not everything could be deleted: {0}"
            });
            // Message when Norderen 4 is not found.
            t.Add("u_none", new string[] { "Norderen 4 ist auf diesem Computer nicht installiert.", "Norderen 4 is not installed on this computer." });
            t.Add("u_portable", new string[] {
                "Eine portable Installation entfernst du, indem du ihren Ordner löschst.",
                "To remove a portable installation, delete its folder."
            });

            // Texts is assigned only after every entry has been added, so no reader ever sees a
            // partly filled table; from here on the dictionary is only read.
            Texts = t;
        }
    }
}
