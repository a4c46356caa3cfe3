namespace Melsano.FaceTec.Api.IdScan
{
    /// <summary>
    /// Upload IdScan to server parameters class with additional flags for IDCross flow.
    /// </summary>
    public class FaceTecIdScanExtendedParameters : FaceTecIdScanOnlyParameters
    {
        /// <summary>
        /// Export photo crop flag.
        /// </summary>
        public bool ExportPhotoIDCrops { get; set; }

        /// <summary>
        /// Skip user confirmation flag.
        /// </summary>
        public bool SkipUserConfirmation { get; set; }
    }
}
