/*
 * Holds one binary value in two forms: a Hex string and a raw Data byte array.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Isla.Api.Models
{
    public class BinaryDataModel
    {
        #region Properties

        public string Hex { get; set; }

        /// <summary>
        /// Base64 bytes
        /// </summary>
        public byte[] Data { get; set; }
        #endregion
    }
}
