using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Cades
{
	/// <summary>
	/// Static methods for *generating* signatures according to the CAdES policies supported by this library.
	/// </summary>
	public static class CadesPoliciesForGeneration
	{
		#region CAdES regular

		/// <summary>
		/// Get the CAdES-BES policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetCadesBasic(ITrustArbitrator trustArbitrator = null)
		{
			// Each generation mapper wraps a single fixed policy spec, whatever the signer
			// certificate.
			return new CadesStaticPolicyMapper(CadesPolicySpec.GetCadesBes(trustArbitrator));
		}

		/// <summary>
		/// Get the CAdES-T policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetCadesT(ITrustArbitrator trustArbitrator = null)
		{
			return new CadesStaticPolicyMapper(CadesPolicySpec.GetCadesT(trustArbitrator));
		}

		/// <summary>
		/// Get the CAdES-C policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetCadesC(ITrustArbitrator trustArbitrator = null)
		{
			return new CadesStaticPolicyMapper(CadesPolicySpec.GetCadesC(trustArbitrator));
		}

		/// <summary>
		/// Get the CAdES-X Long policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetCadesXLong(ITrustArbitrator trustArbitrator = null)
		{
			return new CadesStaticPolicyMapper(CadesPolicySpec.GetCadesXLong(trustArbitrator));
		}

		/// <summary>
		/// Get the CAdES-X Type 1 policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetCadesXType1(ITrustArbitrator trustArbitrator = null)
		{
			return new CadesStaticPolicyMapper(CadesPolicySpec.GetCadesXType1(trustArbitrator));
		}

		/// <summary>
		/// Get the CAdES-X Long Type 1 policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetCadesXLongType1(ITrustArbitrator trustArbitrator = null)
		{
			return new CadesStaticPolicyMapper(CadesPolicySpec.GetCadesXLongType1(trustArbitrator));
		}

		/// <summary>
		/// Get the CAdES-A policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetCadesA(ITrustArbitrator trustArbitrator = null)
		{
			return new CadesStaticPolicyMapper(CadesPolicySpec.GetCadesA(trustArbitrator));
		}

		#endregion

		#region PKI Brazil

		/// <summary>
		/// Get the ICP-Brasil ADR-BASICA (v2.1) policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetPkiBrazilAdrBasica()
		{
			// The public overload always allows other certificate requirements.
			return new IcpBrasilAdrBasicaCadesPolicyMapper(true);
		}

		/// <summary>
		/// Get the ICP-Brasil ADR-BASICA (v2.1) policy mapper for generation
		/// </summary>
		/// <param name="allowOtherCertificateRequirements">A flag specifying whether other requirements should be allowed on the certificate (makes sense for signer certificate only)</param>
		internal static ICadesPolicyMapper GetPkiBrazilAdrBasica(bool allowOtherCertificateRequirements)
		{
			return new IcpBrasilAdrBasicaCadesPolicyMapper(allowOtherCertificateRequirements);
		}

		/// <summary>
		/// Get the ICP-Brasil ADR-TEMPO (v2.1) policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetPkiBrazilAdrTempo()
		{
			return new IcpBrasilAdrTempoCadesPolicyMapper();
		}

		/// <summary>
		/// Get the ICP-Brasil ADR-VALIDACAO (v2.1) policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetPkiBrazilAdrValidacao()
		{
			return new IcpBrasilAdrValidacaoCadesPolicyMapper();
		}

		/// <summary>
		/// Get the ICP-Brasil ADR-ADR-COMPLETA (v2.1) policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetPkiBrazilAdrCompleta()
		{
			return new IcpBrasilAdrCompletaCadesPolicyMapper();
		}

		/// <summary>
		/// Get the ICP-Brasil ADR-ADR-ARQUIVAMENTO (v2.1) policy mapper for generation
		/// </summary>
		public static ICadesPolicyMapper GetPkiBrazilAdrArquivamento()
		{
			return new IcpBrasilAdrArquivamentoCadesPolicyMapper();
		}

		#endregion
	}

	/// <summary>
	/// Static methods for *validating* signatures against the CAdES policies supported by this library.
	/// </summary>
	public static class CadesPoliciesForValidation
	{
		#region CAdES regular

		/// <summary>
		/// Get the CAdES-BES policy mapper for validation
		/// </summary>
		public static ICadesPolicyMapperBySignerInfo GetCadesBasic(ITrustArbitrator trustArbitrator = null)
		{
			return new CadesStaticPolicyMapper(CadesPolicySpec.GetCadesBes(trustArbitrator));
		}

		/// <summary>
		/// Get the CAdES-T and CAdES-C policy mapper for validation, maps all signatures with at least the internal signer certificate protection
		/// </summary>
		public static ICadesPolicyMapperBySignerInfo GetCadesWithSignerCertificateProtection(ITrustArbitrator trustArbitrator = null)
		{
			// The CAdES-T spec is used for validation. The summary says it also covers CAdES-C,
			// because both carry at least signer certificate protection.
			return new CadesStaticPolicyMapper(CadesPolicySpec.GetCadesT(trustArbitrator));
		}

		/// <summary>
		/// Get the CAdES-X Type 1 and CAdES-X Long Type 1 policy mapper for validation, maps all signatures with at least the internal signer certificate protection
		/// </summary>
		public static ICadesPolicyMapperBySignerInfo GetCadesWithCACertificateProtection(ITrustArbitrator trustArbitrator = null)
		{
			// The X Type 1 spec stands for X Type 1 and X Long Type 1 in validation.
			return new CadesStaticPolicyMapper(CadesPolicySpec.GetCadesXType1(trustArbitrator));
		}

		#endregion

		#region PKI Brazil

		/// <summary>
		/// Get the ICP-Brasil ADR-BASICA, ADR-TEMPO, ADR-VALIDACAO, ADR-COMPLETA and ADR-ARQUIVAMENTO policy mapper for validation, maps all versions of all policies
		/// </summary>
		public static ICadesPolicyMapperBySignerInfo GetPkiBrazil()
		{
			// Validation accepts every listed version, so signatures made under older policy
			// versions still validate. ADR-ARQUIVAMENTO starts at V20 and runs to V25; the others
			// run from V10 to V24.
			return new
				CadesAcceptablePoliciesCatalog(
				new List<CadesPolicySpec> {
					//ADR-ARQUIVAMENTO
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV20(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV21(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV22(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV23(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV24(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV25(),

					//ADR-BASICA
					CadesPolicySpec.PkiBrazil.GetAdrBasicaV10(true),
					CadesPolicySpec.PkiBrazil.GetAdrBasicaV11(true),
					CadesPolicySpec.PkiBrazil.GetAdrBasicaV20(true),
					CadesPolicySpec.PkiBrazil.GetAdrBasicaV21(true),
					CadesPolicySpec.PkiBrazil.GetAdrBasicaV22(true),
					CadesPolicySpec.PkiBrazil.GetAdrBasicaV23(true),
					CadesPolicySpec.PkiBrazil.GetAdrBasicaV24(true),

					//ADR-COMPLETA
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV10(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV11(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV20(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV21(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV22(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV23(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV24(),

					//ADR-TEMPO
					CadesPolicySpec.PkiBrazil.GetAdrTempoV10(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV11(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV20(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV21(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV22(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV23(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV24(),

					//ADR-VALIDACAO
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV10(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV11(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV20(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV21(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV22(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV23(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV24()
				}
			);
		}

		/// <summary>
		/// Get the ICP-Brasil ADR-BASICA, ADR-TEMPO, ADR-VALIDACAO, ADR-COMPLETA and ADR-ARQUIVAMENTO
		/// policy mapper for validation, which only map policies with signer certificate requirements
		/// </summary>
		public static ICadesPolicyMapperBySignerInfo GetPkiBrazilWithSignerCertificateProtection()
		{
			// This is the full list minus ADR-BASICA.
			return new
				CadesAcceptablePoliciesCatalog(
				new List<CadesPolicySpec> {
					//ADR-ARQUIVAMENTO
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV20(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV21(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV22(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV23(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV24(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV25(),

					//ADR-COMPLETA
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV10(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV11(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV20(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV21(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV22(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV23(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV24(),

					//ADR-TEMPO
					CadesPolicySpec.PkiBrazil.GetAdrTempoV10(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV11(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV20(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV21(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV22(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV23(),
					CadesPolicySpec.PkiBrazil.GetAdrTempoV24(),

					//ADR-VALIDACAO
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV10(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV11(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV20(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV21(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV22(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV23(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV24()
				}
			);
		}

		/// <summary>
		/// Get the ICP-Brasil ADR-ARQUIVAMENTO, ADR-COMPLETA, ADR-TEMPO and ADR-VALIDACAO
		/// policy mapper for validation, which only map policies with CA certificate requirements
		/// </summary>
		public static ICadesPolicyMapperBySignerInfo GetPkiBrazilWithCACertificateProtection()
		{
			// This list also drops ADR-TEMPO, leaving only policies with CA certificate
			// requirements. Adding a new policy version means updating each list where it applies.
			return new
				CadesAcceptablePoliciesCatalog(
				new List<CadesPolicySpec> {
					//ADR-ARQUIVAMENTO
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV20(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV21(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV22(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV23(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV24(),
					CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV25(),

					//ADR-COMPLETA
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV10(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV11(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV20(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV21(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV22(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV23(),
					CadesPolicySpec.PkiBrazil.GetAdrCompletaV24(),

					//ADR-VALIDACAO
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV10(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV11(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV20(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV21(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV22(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV23(),
					CadesPolicySpec.PkiBrazil.GetAdrValidacaoV24()
				}
			);
		}

		#endregion
	}

	/// <summary>
	/// A simple adapter from ICadesPolicyMapper to ICadesPolicyMapperBySignerInfo, which simply extracts the signing certificate from the signer info
	/// and uses it on the simple mapper.
	/// </summary>
	internal class CadesPolicyMapperBySignerInfoFromSimpleMapper : ICadesPolicyMapperBySignerInfo
	{
		private ICadesPolicyMapper mapper;
		public CadesPolicyMapperBySignerInfoFromSimpleMapper(ICadesPolicyMapper mapper)
		{
			this.mapper = mapper;
		}

		/// <summary>
		/// Only the signing certificate is passed on; the other signer info fields never affect the
		/// chosen policy.
		/// </summary>
		public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo)
		{
			return this.mapper.GetPolicy(signerInfo.SigningCertificate);
		}
	}
}
