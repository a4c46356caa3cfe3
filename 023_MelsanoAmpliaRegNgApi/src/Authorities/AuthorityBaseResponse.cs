/*
 * Result of an authority operation: an optional id, a success flag and an optional common failure.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Authorities
{
    public class AuthorityBaseResponse
    {
        public Guid? Id { get; set; }

        public bool Success { get; set; }

        public AuthorityFailure? CommonFailure { get; set; }
    }
}
