/*
 * Maps the URI strings found in TSL XML to enum values for service status, TSL type and service
 * type, and exposes a single decoding entry point for raw TSL bytes. The tables use the default
 * Dictionary comparer, which is ordinal and case-sensitive, so a URI that differs only in letter
 * case is not found. XmlSchemeInformation checks TslTypesMapper with ContainsKey before reading it
 * and throws "Invalid scheme type" when the key is missing. OnlineTslStore and the preemptive
 * download call DecodeTsl and log any failure.
 */
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Melsano.Pki.Xml;
using System.IO.Compression;
using Melsano.Pki.Tsl.Xml;
using System.Collections.Generic;

namespace Melsano.Pki.Tsl
{
	/// <summary>
	/// These static tables are built once, when the type is first used. Because a collection
	/// initializer calls Add, two equal key strings in one table would throw during type
	/// initialization and make every member of this class unusable.
	/// </summary>
	internal class TslUriMappers {

		/// <summary>
		/// The mapping is many-to-one: the national status URI and its 1999/93/EC counterpart both
		/// give the same value, for example UnderSupervision. A reverse lookup from status to URI
		/// is therefore not unique.
		/// </summary>
		public static Dictionary<string, ServiceStatus> ServiceStatusMapper = new Dictionary<string, ServiceStatus>
		{
			{
				Uris.InAccord,
				ServiceStatus.InAccordance
			},
			{
				Uris.Expired,
				ServiceStatus.Expired
			},
			{
				Uris.Suspended,
				ServiceStatus.Suspended
			},
			{
				Uris.Revoked,
				ServiceStatus.Revoked
			},
			{
				Uris.NotInAccord,
				ServiceStatus.NotInAccordance
			},
			{
				Uris.UnderSupervision,//https://www.gov.br/iti/pt-br/centrais-de-conteudo/2009-12-03-pkibrasil-68-etsi-ts-102231-ssl-pdf
				ServiceStatus.UnderSupervision
			},
			{
				Uris.SupCessation,//https://www.gov.br/iti/pt-br/centrais-de-conteudo/2009-12-03-pkibrasil-68-etsi-ts-102231-ssl-pdf
				ServiceStatus.SupervisionInCessation
			},
			{
				Uris.SupCeased,//https://www.gov.br/iti/pt-br/centrais-de-conteudo/2009-12-03-pkibrasil-68-etsi-ts-102231-ssl-pdf
				ServiceStatus.SupervisionCeased
			},
			{
				Uris.SupRevoked,//https://www.gov.br/iti/pt-br/centrais-de-conteudo/2009-12-03-pkibrasil-68-etsi-ts-102231-ssl-pdf
				ServiceStatus.SupervisionRevoked
			},
			{
				Uris.Accredited,//https://www.gov.br/iti/pt-br/centrais-de-conteudo/2009-12-03-pkibrasil-68-etsi-ts-102231-ssl-pdf
				ServiceStatus.Accredited
			},
			{
				Uris.AccCeased,//https://www.gov.br/iti/pt-br/centrais-de-conteudo/2009-12-03-pkibrasil-68-etsi-ts-102231-ssl-pdf
				ServiceStatus.AccreditationCeased
			},
			{
				Uris.AccRevoked,//https://www.gov.br/iti/pt-br/centrais-de-conteudo/2009-12-03-pkibrasil-68-etsi-ts-102231-ssl-pdf
				ServiceStatus.AccreditationRevoked
			},
			{
				Uris.SetNatLaw,
				ServiceStatus.SetByNationalLaw
			},
			{
				Uris.RecognisedAtNatLaw,
				ServiceStatus.RecognisedAtNationalLevel
			},
			{
				Uris.DeprecatedNatLaw,
				ServiceStatus.DeprecatedByNationalLaw
			},
			{
				Uris.DeprecatedAtNatLevel,
				ServiceStatus.DeprecatedAtNationalLevel
			},
			{
				Uris.Granted,
				ServiceStatus.Granted
			},
			{
				Uris.Withdrawn,
				ServiceStatus.Withdrawn
			},
			{
				Uris.ESigDir1999_93_ECUris.UnderSupervision,
				ServiceStatus.UnderSupervision
			},
			{
				Uris.ESigDir1999_93_ECUris.SupCessation,
				ServiceStatus.SupervisionInCessation
			},
			{
				Uris.ESigDir1999_93_ECUris.SupCeased,
				ServiceStatus.SupervisionCeased
			},
			{
				Uris.ESigDir1999_93_ECUris.SupRevoked,
				ServiceStatus.SupervisionRevoked
			},
			{
				Uris.ESigDir1999_93_ECUris.Accredited,
				ServiceStatus.Accredited
			},
			{
				Uris.ESigDir1999_93_ECUris.AccCeased,
				ServiceStatus.AccreditationCeased
			},
			{
				Uris.ESigDir1999_93_ECUris.AccRevoked,
				ServiceStatus.AccreditationRevoked
			}
		};

		/// <summary>
		/// Three distinct Generic URIs, from the national, EU and 1999/93/EC constant sets, all
		/// yield TslType.Generic; only Schemes yields TslType.Schemes.
		/// </summary>
		public static Dictionary<string, TslType> TslTypesMapper = new Dictionary<string, TslType>
		{
			{
				Uris.Generic,
				TslType.Generic
			},
			{
				Uris.Schemes,
				TslType.Schemes
			},
			{
				Uris.EuUris.Generic,
				TslType.Generic
			},
			{
				Uris.ESigDir1999_93_ECUris.Generic,
				TslType.Generic
			}
		};

		/// <summary>
		/// TslIssuer and TlIssuer both map to ServiceType.TslIssuer. A type URI that is not listed
		/// here is absent, and reading it through the indexer throws KeyNotFoundException, so
		/// callers need ContainsKey or TryGetValue.
		/// </summary>
		public static Dictionary<string, ServiceType> ServiceTypesMapper = new Dictionary<string, ServiceType>
		{
			{
				Uris.CAPKCertificates,
				ServiceType.CAPKCertificates
			},
			{
				Uris.CAQualifiedCertificates,
				ServiceType.CAQualifiedCertificates
			},
			{
				Uris.TimestampAuthority,
				ServiceType.Tsa
			},
			{
				Uris.QualifiedTsts,
				ServiceType.QualifiedTsts
			},
			{
				Uris.TssQualifiedCertificates,
				ServiceType.TssQualifiedCertificates
			},
			{
				Uris.TssAdEsqCandQes,
				ServiceType.TssAdEsqCandQes
			},
			{
				Uris.Ocsp,
				ServiceType.Ocsp
			},
			{
				Uris.OcspQc,
				ServiceType.OcspQc
			},
			{
				Uris.Crl,
				ServiceType.Crl
			},
			{
				Uris.CrlQc,
				ServiceType.CrlQc
			},
			{
				Uris.Ra,
				ServiceType.Ra
			},
			{
				Uris.RaNotHavingPkiId,
				ServiceType.RaNotHavingPkiId
			},
			{
				Uris.NationalRootCaQc,
				ServiceType.NationalRootCaQc
			},
			{
				Uris.IdVerification,
				ServiceType.IdVerificateion
			},
			{
				Uris.CertificateGeneration,
				ServiceType.CertificateGeneration
			},
			{
				Uris.AttributeCa,
				ServiceType.AttributeCertGen
			},
			{
				Uris.Archive,
				ServiceType.Archive
			},
			{
				Uris.RegisteredEMail,
				ServiceType.RegisteredEMail
			},
			{
				Uris.Eds,
				ServiceType.EletronicDeliveryService
			},
			{
				Uris.EdsQ,
				ServiceType.EletronicDeliveryServiceQ
			},
			{
				Uris.Pses,
				ServiceType.PreservationService
			},
			{
				Uris.PsesQ,
				ServiceType.PreservationServiceQ
			},
			{
				Uris.KeyEscrow,
				ServiceType.KeyEscrow
			},
			{
				Uris.PinPassword,
				ServiceType.PinPassword
			},
			{
				Uris.SignaturePolicyAuthority,
				ServiceType.SignaturePolicyAuthority
			},
			{
				Uris.SupervisorySystem,
				ServiceType.SupervisorySystem
			},
			{
				Uris.Voluntary,
				ServiceType.Voluntary
			},
			{
				Uris.TslIssuer,
				ServiceType.TslIssuer
			},
			{
				Uris.TlIssuer,
				ServiceType.TslIssuer
			},
			{
				Uris.Unspecified,
				ServiceType.Unspecified
			}
		};
	}

	/// <summary>
	/// General functions related to Tsl management.
	/// </summary>
	internal class TslUtil {

		/// <summary>
		/// Decodes a TSL into its representation in .NET code.
		/// </summary>
		/// <param name="tsl">the encoded form of a TSL</param>
		/// <returns>the representation of this TSL in the Xml format</returns>
		public static TrustServiceListInfo DecodeTsl(byte[] tsl) {
			// The XML decoder is the only format handled here, and the XmlTsl it returns is passed
			// back as the abstract TrustServiceListInfo. Decoding exceptions are not caught and
			// reach the caller.
			return XmlTsl.Decode(tsl);
		}		
	}
}
