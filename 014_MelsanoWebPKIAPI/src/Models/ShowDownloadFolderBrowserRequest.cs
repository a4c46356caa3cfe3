using System;

namespace Melsano.WebPKI.API.Models {
    /// <summary>
    /// Picks a folder under the download location.
    /// </summary>
    public class ShowDownloadFolderBrowserRequest {
        public String Message { get; set; }
    }
}
