/*
 * Base request for subject operations: a required order number of at most 50 characters and two
 * issue keys, of which only IssueKey2 is required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class SubjectOperationRequest
    {
        [Required]
        [MaxLength(50)]
        public string OrderNumber { get; set; }
        public string IssueKey1 { get; set; }
        [Required]
        public string IssueKey2 { get; set; }
    }
}
