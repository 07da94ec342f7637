using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace BrivaTia
{
    /// <summary>
    /// The answers of one installation. The defaults are those that the welcome text promises
    /// for "Install now": just for this user, Start menu entry and desktop shortcut, no autostart.
    /// </summary>
    internal class Options
    {
        public Mode Mode = Mode.User;
        public string Dir;
        // A local Norderen package used instead of the download (/zip=), else null.
        public string Zip;
        // Null leaves Norderen's own default.
        public bool? ScreenReader;
        public bool StartMenu = true;
        public bool Desktop = true;
        public bool Autostart;
        public bool StartAfter = true;
        public List<Prog> Programs = new List<Prog>();

        // All of it, programs included, for the /run handoff to the elevated copy.
        public string ToJson() { return new JavaScriptSerializer().Serialize(this); }

        public static Options FromJson(string json) { return new JavaScriptSerializer().Deserialize<Options>(json); }
    }
}
