using System.Collections.Generic;

namespace Melsano.WebPKI.API.Models {
    /// <summary>
    /// Check UserCancelled before reading Files.
    /// </summary>
    public class ShowFileBrowseResponse {
        public bool UserCancelled { get; set; }
        public List<FileModel> Files { get; set; }
    }
}
