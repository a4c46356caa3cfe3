/*
 * One device seen by a scan, with its vendor and product identifiers and a presence flag.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class DeviceData
    {
        public string? Name { get; set; }
        public string? DeviceId { get; set; }
        public string? ProductId { get; set; }
        public string? VendorId { get; set; }
        public bool Present { get; set; }
    }
}
