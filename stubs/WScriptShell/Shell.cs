using System.IO;
using System.Runtime.InteropServices;

namespace WScriptShell
{
    // Stand-in for the COM object WScript.Shell of Windows Script Host, with only the members
    // that the setup calls. Microsoft.VisualBasic's CreateObject("WScript.Shell") makes it from
    // this library beside the exe where there is no COM; on Windows the same call makes the real one.
    [ProgId("WScript.Shell")]
    public class Shell
    {
        public Shortcut CreateShortcut(string path)
        {
            return new Shortcut(path);
        }
    }

    public class Shortcut
    {
        private readonly string path;

        public Shortcut(string path) { this.path = path; }

        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }

        // Writes a plain file at the shortcut's path that names its target.
        public void Save()
        {
            File.WriteAllText(path, "TargetPath=" + TargetPath + "\r\nWorkingDirectory=" + WorkingDirectory + "\r\n");
        }
    }
}
