using System;
namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// Public batch signing with a certificate. The offset is in minutes, for example -180 for
    /// UTC-3.
    /// </summary>
    public class CreatePublicSignatureBatchRequest : BaseCreatePublicSignatureBatchRequest
    {
        public byte[] Certificate { get; set; }

        /// <summary>
        /// User time zone offset in minutes
        /// </summary>
        public int? UserTimeZoneOffset { get; set; }
        public Guid? UserId { get; set; }
    }
}
