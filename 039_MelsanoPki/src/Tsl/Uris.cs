namespace Melsano.Pki.Tsl
{
	/// <summary>
	/// Código do todos os package oficiais encontrados no Decreto no 3.596 de 10 de setembro de 2000.
	/// Código do todos os package oficiais encontrados no Decisão 2009/767/CE de 16 de outubro de 2009.
	/// </summary>
	internal class Uris {

		// CA (ICP-Brasil) root
		public static readonly string RootCa_QC = "http://www.iti.gov.br/reps/roots/AC-RAIZ-BRASILv3.crl";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Generic = "http://www.iti.gov.br/tsl/generic";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Schemes = "http://www.iti.gov.br/tsl/schemes";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string CAPKCertificates = "http://www.iti.gov.br/tsl/capk en sd sv unqcic ca cert";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string CAQualifiedCertificates = "http://www.iti.gov.br/tsl/ca qualified certificate en sd sv unqcsld ca qcw sscd eid qcwpkc type";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string TimestampAuthority = "http://www.iti.gov.br/tsl/time stamp authority en sd sv unqcsli tsa type";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string QualifiedTsts = "http://www.iti.gov.br/tsl/qtstunqcsti qtsttype";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string TssQualifiedCertificates = "http://www.iti.gov.br/tsl/tss qualified certificate en sd sv unqcsli tss qcw sscd eid qcwpkc type";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string TssAdEsqCandQes = "http://www.iti.gov.br/tsl/tss ades qcandqes en sd sv unqcsli tss qching type";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Ocsp = "http://www.iti.gov.br/tsl/ocsp en sd sv unqcsld ca ocsp unknown good revoked type";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string OcspQc = "http://www.iti.gov.br/tsl/ocspqc en sd sv unqcsld ca ocsp unknown good revoked qcnoq sscd qccc type";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Crl = "http://www.iti.gov.br/tsl/crl en sd sv unqcsld ca crl unknown inca revoked type";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string CrlQc = "http://www.iti.gov.br/tsl/crlqc en sd sv unqcsld ca crl unknown inca revoked qccc qcnoq sscd type";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Ra = "http://www.iti.gov.br/tsl/ra kq en sd sv unqcsld ra kq kskcswam ddr type";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string RaNotHavingPkiId = "http://www.iti.gov.br/tsl/ra q en q<sd q<sv q<unqcsld q<ra kq en sd sv unqcsld ra q<kq q<kskcswam q<ddr";

		// NOT ICP-Brasil (europe)
		public static readonly string NationalRootCaQc = "http://www.iti.gov.br/tsl/nrca en sd sv unqcsld nrca qcrcnaqc qccc qcnoq sscd type";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string IdVerification = "http://www.iti.gov.br/tsl/id verification en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string CertificateGeneration = "http://www.iti.gov.br/tsl/cert gen en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string AttributeCa = "http://www.iti.gov.br/tsl/attr svc en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Archive = "http://www.iti.gov.br/tsl/archive svc en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string RegisteredEMail = "http://www.iti.gov.br/tsl/e svc en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Eds = "http://www.iti.gov.br/tsl/eds en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string EdsQ = "http://www.iti.gov.br/tsl/eds q en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Pses = "http://www.iti.gov.br/tsl/pres svc en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string PsesQ = "http://www.iti.gov.br/tsl/pres svc q en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string KeyEscrow = "http://www.iti.gov.br/tsl/key esc svc en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string PinPassword = "http://www.iti.gov.br/tsl/pin pwd svc en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string SignaturePolicyAuthority = "http://www.iti.gov.br/tsl/sig svc en sd sv unspec";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string SupervisorySystem = "http://www.iti.gov.br/tsl/scc en sd sv unspecified";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Voluntary = "http://www.iti.gov.br/tsl/voluntary certificate source en sd sv unqcsld voltl type";

		// NOT ICP-Brasil (europe)
		public static readonly string TslIssuer = "http://www.iti.gov.br/tsl/tslsigningcert type";

		// NOT ICP-Brasil (europe)
		public static readonly string TlIssuer = "http://uri.etsi.org/TrstSvc/Svctype/TLIssuer";

		// NOT ICP-Brasil (europe)
		public static readonly string Unspecified = "http://uri.etsi.org/TrstSvc/Svctype/Unspecified";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string InAccord = "http://www.iti.gov.br/tsl/in accord";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Expired = "http://www.iti.gov.br/tsl/expired certificate validity";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Suspended = "http://www.iti.gov.br/tsl/suspended certificate validity";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Revoked = "http://www.iti.gov.br/tsl/revoked certificate validity";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string NotInAccord = "http://www.iti.gov.br/tsl/not in accord";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string Appropriate = "http://www.iti.gov.br/tsl/no appropriate qualification condition";

		// ICP-Brasil - Decreto no 3.596 de 10 de setembro de 2000.
		public static readonly string RulesCommon = "http://www.iti.gov.br/tsl/under supervision conditions defined in Medida Provisória nº 1.411/1999 MP";

		// ICP-Brasil - https://www.iti.gov.br/icp-brasil/atualizacao-cp/22-icp/47-atualizacao-ads-cp
		public static readonly string UnderSupervision = "http://www.iti.gov.br/tsl/under supervision additional service";

		// ICP-Brasil - https://www.iti.gov.br/icp-brasil/atualizacao-cp/22-icp/47-atualizacao-ads-cp
		public static readonly string SupCessation = "http://www.iti.gov.br/tsl/supervision in cessation additional service";

		// ICP-Brasil - https://www.iti.gov.br/icp-brasil/atualizacao-cp/22-icp/47-atualizacao-ads-cp
		public static readonly string SupCeased = "http://www.iti.gov.br/tsl/supervision ceased additional service";

		// ICP-Brasil - https://www.iti.gov.br/icp-brasil/atualizacao-cp/22-icp/47-atualizacao-ads-cp
		public static readonly string SupRevoked = "http://www.iti.gov.br/tsl/supervision revoked additional service";

		// ICP-Brasil - https://www.iti.gov.br/icp-brasil/atualizacao-cp/22-icp/47-atualizacao-ads-cp
		public static readonly string Accredited = "http://www.iti.gov.br/tsl/accredited additional service";

		// ICP-Brasil - https://www.iti.gov.br/icp-brasil/atualizacao-cp/22-icp/47-atualizacao-ads-cp
		public static readonly string AccCeased = "http://www.iti.gov.br/tsl/accreditation ceased additional service";

		// ICP-Brasil - https://www.iti.gov.br/icp-brasil/atualizacao-cp/22-icp/47-atualizacao-ads-cp
		public static readonly string AccRevoked = "http://www.iti.gov.br/tsl/accreditation revoked additional service";

		// NOT ICP-Brasil (europe)
		public static readonly string SetNatLaw = "http://uri.etsi.org/TrstSvc/TrustedList/Svcstatus/setbynationallaw";

		// NOT ICP-Brasil (europe)
		public static readonly string RecognisedAtNatLaw = "http://uri.etsi.org/TrstSvc/Svcstatus/recognisedatnationallevel";

		// NOT ICP-Brasil (europe)
		public static readonly string DeprecatedNatLaw = "http://uri.etsi.org/trstsvc/trustedlist/svcstatus/deprecatedbynationallaw";

		// NOT ICP-Brasil (europe)
		public static readonly string DeprecatedAtNatLevel = "http://uri.etsi.org/trstsvc/trustedlist/svcstatus/deprecatedatnationallevel";

		// NOT ICP-Brasil (europe)
		public static readonly string Granted = "http://uri.etsi.org/TrstSvc/TrustedList/Svcstatus/granted";

		// NOT ICP-Brasil (europe)
		public static readonly string Withdrawn = "http://uri.etsi.org/TrstSvc/TrustedList/Svcstatus/withdrawn";

		/// <summary>
		/// Identifiers used for the EU list of lists; only Generic is referenced by the mappers.
		/// </summary>
		public class EuUris {
			//  List Of The Lists https://ec.europa.eu/information_society/policy/esignature/trusted-list/tl-hr.pdf

			// EU List Of The Lists
			public static readonly string Generic = "http://ec.europa.eu/information_society/policy/esignature/trusted-list/tl-mp.xml";

			// EU List Of The Lists
			public static readonly string ListOfTheLists = "http://ec.europa.eu/information_society/policy/esignature/trusted-list/tl-mp.xml (ListOfTheLists)";

			// EU List Of The Lists
			public static readonly string RulesListOfTheLists = "http://uri.etsi.org/TrstSvc/RulesForTSLIntepretation (RulesForListOfTLIntepretation)";

			// EU List Of The Lists
			public static readonly string RulesCommon = "http://uri.etsi.org/TrstSvc/RulesForTSLIntepretation";

			//  QC With SSCD https://ec.europa.eu/information_society/policy/esignature/trusted-list/tl-hr.pdf
			// EU List Of The Lists
			public static readonly string QCWithSSCD = "http://uri.etsi.org/101162/TrstSvc/Svcstatus/unspecifiedQCs";

			//  QC For Legal Person https://ec.europa.eu/information_society/policy/esignature/trusted-list/tl-hr.pdf
			// EU List Of The Lists
			public static readonly string QcNoSscd = "http://uri.etsi.org/TrstSvc/Svcstatus/unspecifiedQCs";

			//  QCSSCD Status As In Cert https://ec.europa.eu/information_society/policy/esignature/trusted-list/tl-hr.pdf
			// EU List Of The Lists
			public static readonly string QcsscdStatusAsInCert = "http://uri.etsi.org/TrstSvc/Svcstatus/unspecifiedQCs";

			//  QC For Legal Person https://ec.europa.eu/information_society/policy/esignature/trusted-list/tl-hr.pdf
			// EU List Of The Lists
			public static readonly string QcForLegalPerson = "http://uri.etsi.org/TrstSvc/TrustedList/Svctype/unspecifiedPKC.Category/pkc-legalperson";

			//  QC Statement https://ec.europa.eu/information_society/policy/esignature/trusted-list/tl-hr.pdf
			// EU List Of The Lists
			public static readonly string QcStatement = "http://uri.etsi.org/TrstSvc/TrustedList/Svctype/unspecifiedQC.Criteria/list";

			//  No Appropriate Qualification Condition https://ec.europa.eu/information_society/policy/esignature/trusted-list/tl-hr.pdf
			// EU List Of The Lists
			public static readonly string Appropriate = "http://www.iti.gov.br/tsl/no appropriate qualification condition";
		}

		/// <summary>
		/// Status and type identifiers from the older EU directive scheme, accepted beside the
		/// Brazilian ones.
		/// </summary>
		public class ESigDir1999_93_ECUris {
			public static readonly string Generic = "http://ec.europa.eu/information_society/policy/esignature/eu_legislation/directive/esignatures_directive_index_en.htm";

			public static readonly string UnderSupervision = "http://uri.etsi.org/TrstSvc/eSigDir1999/93EC/Svcstatus/undersupervision";

			public static readonly string SupCessation = "http://uri.etsi.org/TrstSvc/eSigDir1999/93EC/Svcstatus/supervisionincessation";

			public static readonly string SupCeased = "http://uri.etsi.org/TrstSvc/eSigDir1999/93EC/Svcstatus/supervisionceased";

			public static readonly string SupRevoked = "http://uri.etsi.org/TrstSvc/eSigDir1999/93EC/Svcstatus/supervisionrevoked";

			public static readonly string Accredited = "http://uri.etsi.org/TrstSvc/eSigDir1999/93EC/Svcstatus/accredited";

			public static readonly string AccCeased = "http://uri.etsi.org/TrstSvc/eSigDir1999/93EC/Svcstatus/accreditationceased";

			public static readonly string AccRevoked = "http://uri.etsi.org/TrstSvc/eSigDir1999/93EC/Svcstatus/accreditationrevoked";

			public static readonly string Appropriate = "http://uri.etsi.org/TrstSvc/Staller/CA/PKC/stall";

			public static readonly string RulesCommon = "http://uri.etsi.org/TrstSvc/eSigDir1999/93EC/Prov/Rules/";

			public static readonly string RulesCC = "http://uri.etsi.org/TrstSvc/eSigDir1999/93EC/QcStatements/Rules/";
		}
	}
}
