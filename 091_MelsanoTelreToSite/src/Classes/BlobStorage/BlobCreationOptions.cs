using System;

namespace Melsano.TelreTo.Site.Classes.BlobStorage {
    /// <summary>
    /// Settings applied when BlobStorage creates a record; a null KeepAlive falls back to
    /// BlobStorage.DefaultKeepAlive, five minutes.
    /// </summary>
    public class BlobCreationOptions {
        // Details help the user identify the blob example: backupfile.rar.0, 99999993.sql.0
        public string Details { get; set; }
        // Original filename
        public string Filename { get; set; }
        // MIME Type for the file, for downloading
        public string MimeType { get; set; }
        // The time-span before the file becomes elegible for deletion only if not referenced. 
        // If null the default is to use the application configured keep-alive, set with .SetKeepAliveFromNow()
        public TimeSpan? KeepAlive { get; set; }
        // When set to true - automatically register a reference to avoid race conditions
        public bool AutoReference { get; set; }
    }
}
