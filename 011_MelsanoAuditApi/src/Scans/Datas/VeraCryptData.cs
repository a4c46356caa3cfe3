/*
 * One VeraCrypt volume; unlike BitLockerData, its sizes are kept as strings, as is the
 * removable-media value.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class VeraCryptData
    {
        public string? DriveLetter { get; set; }
        public string? DiskSize { get; set; }
        public string? DiskFreeSpace { get; set; }
        public string? EncryptionAlgorithm { get; set; }
        public string? VolumePath { get; set; }
        public string? RemovableMedia { get; set; }
    }
}
