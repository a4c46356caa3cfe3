/*
 * Plug-and-play entity, like DeviceData but without vendor or product identifiers.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class PnpEntityData
    {
        public string? Name { get; set; }
        public string? DeviceId { get; set; }
        public bool Present { get; set; }
    }
}
