/*
 * Lock or unlock request for an agent; the description is optional, at most 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.Agents
{
    public class UpdateAgentLockStatusRequest
    {
        public bool Lock { get; set; }

        [MaxLength(500)]
        public string? Description { get; set; }
    }
}
