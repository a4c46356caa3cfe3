/*
 * Holder-type action request: Type carries RequiredNonDefault, and Description is capped at 500
 * characters.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public class HolderTypeActionRequest
    {
        [RequiredNonDefault]
        public HolderTypeActionTypes Type { get; set; }
        [MaxLength(500)]
        public string Description { get; set; }
    }
}
