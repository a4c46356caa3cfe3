/*
 * Picks the CAdES policy for validating an existing signer, either a single fixed policy or the
 * best fit from a list of acceptable ones. With a fixed policy, it hands off to
 * WebPkiCadesPolicyMapper in validation mode, using the signer's certificate. Otherwise it fills a
 * catalog with every known version of each listed Brazilian ADR policy and lets the catalog choose
 * from the signer info. Either way, the caller's trust arbitrator ends up on the result.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.WebPKI.API.Models;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.WebPKI.API.PKI
{
    /// <summary>
    /// Maps the WebPKI API AcceptableCadesPolicies to .NET CadesPolicySpec and uses the information available at signer info + trust arbitrator to create a
    /// complete policy
    /// </summary>
    internal class WebPkiCadesPolicyMapperBySignerInfo : ICadesPolicyMapperBySignerInfo
    {
        private ITrustArbitrator trustArbitrator;
        private CadesPolicies? specificPolicy;
        private List<CadesPolicies> acceptablePolicies;
        private bool clearPolicyArbitrators;

        /// <summary>
        /// At least one source of policy must exist: a null specificPolicy together with a null or
        /// empty list throws CommandParameterNotSet. If both are given, the specific policy wins in
        /// GetPolicy.
        /// </summary>
        public WebPkiCadesPolicyMapperBySignerInfo(CadesPolicies? specificPolicy, List<CadesPolicies> acceptablePolicies, Melsano.Pki.ITrustArbitrator trustArbitrator, bool clearPolicyArbitrators) {
            if (!specificPolicy.HasValue) {
                if (acceptablePolicies == null || !acceptablePolicies.Any()) {
                    throw new WebPkiException("A specific policy or a list of acceptable policies must be passed for CAdES validation", ErrorCodes.CommandParameterNotSet);
                }
            }
			this.clearPolicyArbitrators = clearPolicyArbitrators;
			this.specificPolicy = specificPolicy;
			this.acceptablePolicies = acceptablePolicies;
			this.trustArbitrator = trustArbitrator;
		}

		public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo) {
			if (specificPolicy.HasValue) {
				// generation is false, so CadesT and the higher ADR levels, which are refused when
				// signing, are accepted here. Clearing and arbitrator handling happen inside that
				// mapper.
				WebPkiCadesPolicyMapper mapper = new WebPkiCadesPolicyMapper(specificPolicy.Value, trustArbitrator, clearPolicyArbitrators, false);
				return mapper.GetPolicy(signerInfo.SigningCertificate);
			}

			// This local variable shadows the field of the same name, which is why the loop reads
			// this.acceptablePolicies. The null is cast so the compiler picks the constructor
			// overload that takes IEnumerable<CadesPolicySpec>.
			CadesAcceptablePoliciesCatalog acceptablePolicies = new CadesAcceptablePoliciesCatalog((IEnumerable<CadesPolicySpec>) null);
			foreach (CadesPolicies p in this.acceptablePolicies) {
				// Each listed level expands to all of its versions. For example, BrazilAdrBasica
				// adds V10, V11, V20, V21 and V22, while BrazilAdrArquivamento adds only V20 to
				// V23. Cms, CadesBes, CadesT and any other values hit the default branch and add
				// nothing, so a list holding only those gives the catalog no policies.
				switch (p) {
					case CadesPolicies.BrazilAdrBasica:
						acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrBasicaV10(true));
						acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrBasicaV11(true));
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrBasicaV20(true));
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrBasicaV21(true));
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrBasicaV22(true));
                        break;
                    case CadesPolicies.BrazilAdrTempo:
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrTempoV10());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrTempoV11());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrTempoV20());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrTempoV21());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrTempoV22());
                        break;
                    case CadesPolicies.BrazilAdrValidacao:
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrValidacaoV10());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrValidacaoV11());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrValidacaoV20());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrValidacaoV21());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrValidacaoV22());
                        break;
                    case CadesPolicies.BrazilAdrCompleta:
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrCompletaV10());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrCompletaV11());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrCompletaV20());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrCompletaV21());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrCompletaV22());
                        break;
                    case CadesPolicies.BrazilAdrArquivamento:
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV20());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV21());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV22());
                        acceptablePolicies.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV23());
                        break;
                    default:
						break;
				}
			}

			// The catalog chooses among the added specs using the signer info.
			CadesPolicySpec policy = acceptablePolicies.GetPolicy(signerInfo);

			// The caller's arbitrator is added whether or not clearing is asked for. The flag only
			// decides whether the spec's existing arbitrators are removed first.
			if (clearPolicyArbitrators) {
				policy.ClearTrustArbitrator(true);
			}
			policy.AddTrustArbitrator(trustArbitrator, false);

			return policy;
		}
	}
}
