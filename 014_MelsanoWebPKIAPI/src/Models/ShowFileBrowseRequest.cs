/*
 * Holds file browser options: a dialog title, a multiple-selection flag and a list of file
 * filters.
 */
using System;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
    public class ShowFileBrowseRequest {
        public String DialogTitle { get; set; }
        public bool Multiselect { get; set; }
        public List<FileFilterModel> Filters { get; set; }
    }
}
