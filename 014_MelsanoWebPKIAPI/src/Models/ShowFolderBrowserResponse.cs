/*
 * Returns a cancel flag and a Path, where the download variant returns RelativePath instead.
 */
using System;

namespace Melsano.WebPki.CommonApi {
    public class ShowFolderBrowserResponse {
        public bool UserCancelled { get; set; }
        public String Path { get; set; }
    }
}
