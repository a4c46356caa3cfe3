/*
 * Body for posting where a signature was made: thumbprint and digest as raw bytes, a position with
 * accuracy and timestamp, and the client OS, all marked Required.
 */
using Melsano.Isla.Api.Models;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Isla.Api.Requests
{
    public class PostSignatureLocationRequest
    {
        #region Properties

        /// <summary>
        /// As byte arrays, both of these values travel as base64 strings in JSON.
        /// </summary>
        [Required]
        public byte[] CertificateThumbprint { get; set; }
        [Required]
        public byte[] SignatureDigest { get; set; }
        [Required]
        public PositionModel Position { get; set; }
        [Required]
        public OperatingSystems OS { get; set; }

        #endregion
    }
}
