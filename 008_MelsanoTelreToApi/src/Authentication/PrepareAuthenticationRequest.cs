using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Authentication
{
    /// <summary>
    /// First step of certificate authentication; both settings may be left null.
    /// </summary>
    public class PrepareAuthenticationRequest
    {
        /// <summary>
        /// Specifies which SecurityContext to use or null to use the default one.
        /// </summary>
        public Guid? SecurityContextId { get; set; }

        /// <summary>
        /// Whether to treat signature validation results which revocation status is unknown as valid.
        /// </summary>
        /// <remarks>
        /// CRL and OCSP services are not 100% reliable. So, if revocation status
        /// verification was required for the signature to be considered valid,
        /// sometimes a valid signature would be deemed invalid because the
        /// revocation server was unreachable, or some other issue like that.
        ///
        /// This member was added so you can circumvent this limitation by
        /// checking for signatures that are invalid because of the
        /// RevocationStatusUnknown flag, in which case you can present a proper
        /// error message to the user saying that the signature will only be
        /// considered valid after the server list is back online.
        ///
        /// Repeated attempts to the server list might confirm the revocation
        /// status as okay. The use of this parameter is meant to address the
        /// issue of false negatives during the revocation check step.
        ///
        /// Even so, this parameter should be used sparsingly, because there are
        /// scenarios where you really need to check revocation and consider
        /// signature invalid when revocation status is unknown. If you are not
        /// sure what to do, set this parameter to false, so when revocation
        /// status is unknown the signature will not be considered valid.
        /// </remarks>
        public bool? IgnoreRevocationStatusUnknown { get; set; }
    }
}
