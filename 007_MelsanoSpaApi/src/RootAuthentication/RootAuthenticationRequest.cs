/*
 * Carries the root password, which data annotations mark as required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.RootAuthentication 
{
    public class RootAuthenticationRequest
    {
        [Required]
        public string RootPassword { get; set; }
    }
}
