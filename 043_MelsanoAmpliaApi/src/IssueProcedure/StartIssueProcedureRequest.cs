using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.IssueProcedure
{
    /// <summary>
    /// First step of the issue ceremony.
    /// </summary>
    public class StartIssueProcedureRequest
    {
        /// <summary>
        /// The secret the customer shared with his user for him to prove identity, after creating the order with Amplia.
        /// </summary>
        [Required]
        public string Secret { get; set; }
    }
}
