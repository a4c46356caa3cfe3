using System;

namespace Melsano.WebPKI.API.Models {
    /// <summary>
    /// One filter entry for the file dialog.
    /// </summary>
    public class FileFilterModel {
        public String Description { get; set; }
        public String Extension { get; set; }
    }
}
