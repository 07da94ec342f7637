using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace BrivaTia {

    // An error that stops the installation.
    internal class SetupException : Exception {
        /// <summary>
        /// The message is meant to be shown to the user as it is, so it is usually built with
        /// Localizer.Translate.
        /// </summary>
        public SetupException(string msg) : base(msg) {
        }
    }

    // One Norderen program from the catalog.
    internal class Prog {
        /// <summary>
        /// One catalog entry; Size and Sha256 describe the download at Url.
        /// </summary>
        public string Name;
        public string Title;
        public string Version;
        public string Url;
        public string Sha256;
        public string Category;
        public string CategoryTitle;
        public string Description;
        /// <summary>
        /// Size of the download; prog_size shows it in megabytes.
        /// </summary>
        public long Size;
    }

    // The Norderen programs on the update server.
    internal static class Catalog {
        /// <summary>
        /// The update server, ending in "/"; the environment variable NORDEREN_UPDATES points the
        /// setup at another one.
        /// </summary>
        public static string Server {
            get { return Environment.GetEnvironmentVariable("NORDEREN_UPDATES") ?? "https://updates.example/"; }
        }

        // Titles, descriptions and categories come in the user's language.
        public static List<Prog> Programs() {
            return new JavaScriptSerializer().Deserialize<List<Prog>>(Fetch("norderen4/programs.json?lang=" + Localizer.Lang));
        }

        // An address on the update server; a relative one is taken from Server.
        public static Uri Address(string url) {
            return new Uri(new Uri(Server), url);
        }

        public static string Fetch(string url) {
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 }) {
                return wc.DownloadString(Address(url));
            }
        }
    }
}
