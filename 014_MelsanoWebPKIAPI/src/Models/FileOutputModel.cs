/*
 * Holds output delivery settings: a Mode from FileOutputModes, with folder path, dialog title and
 * file name suffix.
 */
namespace Melsano.WebPki.CommonApi {
    public class FileOutputModel {
        public FileOutputModes Mode { get; set; }
        public string FolderPath { get; set; }
        public string DialogTitle { get; set; }
        public string FileNameSuffix { get; set; }
    }
}
