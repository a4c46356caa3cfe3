using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RestBio
{
    /// <summary>
    /// Starts a RestBio session for an order identified by its number.
    /// </summary>
    public class RestBioStartRequest
    {
        /// <summary>
        /// This is an identifier that can be used to search orders using <see cref="OrdersReportSearchParams"/>.
        /// </summary> 
        [DataAnnotations.MaxLength(50)]
        public string OrderNumber { get; set; }
    }
}
