/*
 * Keeps older static entry points that each forward straight to a current factory: five generation
 * mappers come from CadesPoliciesForGeneration and one validation mapper, chosen per signer info,
 * comes from CadesPoliciesForValidation.
 */
using System;

namespace Melsano.Pki.Cades
{
    [Obsolete("Use methods in CadesPoliciesForGeneration or CadesPoliciesForValidation instead")]
    public static class BrazilCadesPolicyMappers
    {
        /// <summary>
        /// The signing-time flag passes through unchanged; this is the only method here that takes
        /// an argument.
        /// </summary>
        public static ICadesPolicyMapper GetAdrBasica(bool includeSigningTime)
        {
            return CadesPoliciesForGeneration.GetPkiBrazilAdrBasica(includeSigningTime);
        }

        public static ICadesPolicyMapper GetAdrTempo()
        {
            return CadesPoliciesForGeneration.GetPkiBrazilAdrTempo();
        }

        public static ICadesPolicyMapper GetAdrValidacao()
        {
            return CadesPoliciesForGeneration.GetPkiBrazilAdrValidacao();
        }

        public static ICadesPolicyMapper GetAdrCompleta()
        {
            return CadesPoliciesForGeneration.GetPkiBrazilAdrCompleta();
        }

        public static ICadesPolicyMapper GetAdrArquivamento()
        {
            return CadesPoliciesForGeneration.GetPkiBrazilAdrArquivamento();
        }

        /// <summary>
        /// The result selects a policy from each signer info during validation rather than fixing
        /// one policy for generation.
        /// </summary>
        public static ICadesPolicyMapperBySignerInfo GetCadesSignerInfoPolicyMapper()
        {
            return CadesPoliciesForValidation.GetPkiBrazil();
        }
    }
}
