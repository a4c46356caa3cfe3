using System;

namespace Melsano.WebPKI.API.Models {
    /// <summary>
    /// Text shown in the folder dialog.
    /// </summary>
    public class ShowFolderBrowserRequest {
        public String Message { get; set; }
    }
}
