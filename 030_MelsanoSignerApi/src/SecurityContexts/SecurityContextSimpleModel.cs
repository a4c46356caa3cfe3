using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.SecurityContexts
{
    /// <summary>
    /// A security context (trust policy) with the signature kinds it allows.
    /// </summary>
    public class SecurityContextSimpleModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SpanishName { get; set; }
        public string EnglishName { get; set; }
        public string PortugueseName { get; set; }
        public bool AllowDigitalSignature { get; set; }
        public bool AllowTelrivikSignature { get; set; }
        public AuthenticationTypesModel AllowedElectronicTypes { get; set; }
        public bool RequireLivenessOnDatavalidAuthentication { get; set; }
        public bool RequireLivenessOnSelfieAuthentication { get; set; }
    }
}
