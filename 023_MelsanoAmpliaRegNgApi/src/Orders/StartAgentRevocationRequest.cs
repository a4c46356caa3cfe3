/*
 * Agent revocation request: a reason checked by RequiredNonDefault, a required description of at
 * most 500 characters, an optional reason text of at most 50, uploaded files and the agent
 * certificate bytes.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.Spa.Api;
using Melsano.DataAnnotations;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartAgentRevocationRequest
    {
        [RequiredNonDefault]
        public OrderRevocationReasons Reason { get; set; }

        [Required]
        [MaxLength(500)]
        public string Description { get; set; }
        
        [MaxLength(50)]
        public string ReasonDesc { get; set; }
        
        /// <summary>
        /// Has no attributes, so a null or empty list passes validation.
        /// </summary>
        public List<UploadModel> Files { get; set; }

        public byte[] AgentCertificate { get; set; }
    }
}
