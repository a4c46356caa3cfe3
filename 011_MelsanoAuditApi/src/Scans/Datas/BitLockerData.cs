/*
 * One drive's BitLocker state; size and free space are numbers, while the encryption, protection
 * and conversion statuses stay text.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class BitLockerData
    {
        public string? DriveLetter { get; set; }
        public string? Description { get; set; }
        public double Size { get; set; }
        public double FreeSpace { get; set; }
        public string? EncryptionType { get; set; }
        public string? ProtectionStatus { get; set; }
        public string? ConversionStatus { get; set; }
    }
}
