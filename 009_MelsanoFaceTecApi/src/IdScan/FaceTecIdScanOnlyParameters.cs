namespace Melsano.FaceTec.Api.IdScan
{
    /// <summary>
    /// Only upload IdScan to server parameters class.
    /// </summary>
    public class FaceTecIdScanOnlyParameters
    {
        /// <summary>
        /// Id scan property.
        /// </summary>
        public string IdScan { get; set; }

        /// <summary>
        /// Id scan front image property.
        /// </summary>
        public string IdScanFrontImage { get; set; }

        /// <summary>
        /// Id scan back image property.
        /// </summary>
        public string IdScanBackImage { get; set; }
    }
}
