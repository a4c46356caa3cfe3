namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Audit view of an artifact: its text content plus the blockchain record it was stamped into.
    /// </summary>
    public class AuditInfoModel
    {
        /// <summary>
        /// Content of the Artifact in txt format
        /// </summary>
        public byte[] Txt { get; set; }

        public HashBlockModel Block { get; set; }
    }
}
