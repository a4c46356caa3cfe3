/*
 * Base customer-account request: Name is required and must be 3 to 100 characters long, so "AB" is
 * rejected.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.CustomerAccounts
{
    public class CustomerAccountBaseRequest
    {
        [Required]
        [MinLength(3)]
        [MaxLength(100)]
        public string Name { get; set; }
    }
}
