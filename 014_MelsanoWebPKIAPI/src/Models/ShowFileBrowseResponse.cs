/*
 * Returns a cancel flag and a list of file models.
 */
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
    public class ShowFileBrowseResponse {
        public bool UserCancelled { get; set; }
        public List<FileModel> Files { get; set; }
    }
}
