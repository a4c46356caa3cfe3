/*
 * Carries one message string for the folder browser.
 */
using System;

namespace Melsano.WebPki.CommonApi {
    public class ShowFolderBrowserRequest {
        public String Message { get; set; }
    }
}
