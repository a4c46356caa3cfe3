/*
 * Identifies an authority either by Guid id or by organization identifier. Each factory sets only
 * one of them, and ToString renders whichever is in use, preferring the id.
 */
using Melsano.DataAnnotations;
using System;

namespace Melsano.AmpliaRegNg.Api.Authorities
{
    [AtLeastOneProperty("Id", "OrganizationIdentifier")]
    public class AuthorityReference
    {
        public Guid? Id { get; set; }

        public string OrganizationIdentifier { get; set; }

        public static AuthorityReference FromId(Guid id)
        {
            return new AuthorityReference
            {
                Id = id
            };
        }

        public static AuthorityReference FromOrganizationIdentifier(string organizationIdentifier)
        {
            return new AuthorityReference
            {
                OrganizationIdentifier = organizationIdentifier
            };
        }

        public override string ToString()
        {
            // The id wins when both are set, and with neither set this yields "organization
            // identifier " with nothing after it.
            if (!Id.HasValue)
            {
                return $"organization identifier {OrganizationIdentifier}";
            }
            else
            {
                return $"id {Id}";
            }
        }
    }
}
