/*
 * ID scan input plus two flags, one for exporting crops and one for skipping user confirmation.
 */
namespace Melsano.FaceTec.Api.IdScan
{
    public class IdScanExtendedParameters : IdScanOnlyParameters
    {
        public bool ExportPhotoIDCrops { get; set; }
        public bool SkipUserConfirmation { get; set; }
    }
}
