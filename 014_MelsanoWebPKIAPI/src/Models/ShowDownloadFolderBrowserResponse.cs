/*
 * Returns a cancel flag and the selected folder as a relative path.
 */
using System;

namespace Melsano.WebPki.CommonApi {
    public class ShowDownloadFolderBrowserResponse {
        public bool UserCancelled { get; set; }
        public String RelativePath { get; set; }
    }
}
