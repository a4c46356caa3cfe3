/*
 * Pairs a description with an extension, used as file filters in ShowFileBrowseRequest.
 */
using System;

namespace Melsano.WebPki.CommonApi {
    public class FileFilterModel {
        public String Description { get; set; }
        public String Extension { get; set; }
    }
}
