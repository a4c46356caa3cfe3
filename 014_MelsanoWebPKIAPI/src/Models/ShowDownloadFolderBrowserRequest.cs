/*
 * Carries one message string for the download-folder browser.
 */
using System;

namespace Melsano.WebPki.CommonApi {
    public class ShowDownloadFolderBrowserRequest {
        public String Message { get; set; }
    }
}
