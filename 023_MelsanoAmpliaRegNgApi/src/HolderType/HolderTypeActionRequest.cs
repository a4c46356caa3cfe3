/*
 * Request body for a holder-type action: an action kind checked by RequiredNonDefault and an
 * optional description of at most 500 characters.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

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
