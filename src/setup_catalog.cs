using System;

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
}
