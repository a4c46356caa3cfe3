namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// CsrEncoded is Base64 text, with parsed details in CsrInfo.
    /// </summary>
    public class IssueCustomCsrResponse
    {
        /// <summary>
        /// The Base64 string encoded with a trust chain to the selected Amplia Root.
        /// </summary>
        public string CsrEncoded { get; set; }

        /// <summary>
        /// Inner details of the CSR.
        /// </summary>
        public CsrInfo CsrInfo { get; set; }
    }
}
