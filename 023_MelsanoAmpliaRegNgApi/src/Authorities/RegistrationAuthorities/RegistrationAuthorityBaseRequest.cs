/*
 * Adds to the authority request a note of up to 200 characters and three confirmation switches,
 * each defaulting to false.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities
{

    public class RegistrationAuthorityBaseRequest : AuthorityBaseRequest
    {
        [MaxLength(200)]
        public string Note { get; set; }

        public bool AllowConfirmationAgents { get; set; }

        public bool AllowConfirmationHelp { get; set; }

        public bool ConfirmationAlwaysRequired { get; set; }
    }
}
