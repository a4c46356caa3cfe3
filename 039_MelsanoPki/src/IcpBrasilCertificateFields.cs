using System;
using System.Linq;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1;

namespace Melsano.Pki {
	/// <summary>
	/// Access properties from an ICP-Brasil certificate.
	/// </summary>
	public partial class IcpBrasilCertificateFields {
		/// <summary>
		/// Only the subject name, extensions and IsCA flag of this certificate are read; every
		/// field below is derived from them.
		/// </summary>
		private PKCertificate certificate;
		private GeneralNames subjectAlternativeName;
		
		private string serializedFieldsFromSan;
		
		private string companyCNPJ;
		private string sanCertificadoPessoaFisicaNumeroINSS;
		private string companyLegalName;
		private string sanCertificadoPessoaFisicaNumeroRegistroIdentidadeCivil;
		private string sanCertificadoPessoaFisicaDadosEleitorais;
		private string sanCertificadoPessoaFisicaNumeroSigepe;
		private string sanCertificadoPessoaFisicaDadosBasicos;
		private string sanCertificadoPessoaJuridicaNumeroINSS;
		
		private string sanNomeSocial;
		private string companyResponsibleData;
		private string sanCertificadoPessoaJuridicaNomeResponsavel;
		
		private bool isPessoaFisica;
		private bool isPessoaJuridica;
		private bool isAplicacao;
		
		
		LazyLoadedValue responsavelValue;
		LazyLoadedValue cpfValue;
		LazyLoadedValue cpfFormattedValue;
		LazyLoadedValue cnpjValue;
		LazyLoadedValue cnpjFormattedValue;
		LazyLoadedValue companyNameValue;
		LazyLoadedValue certificateTypeValue;
		LazyLoadedValue rgFieldsValue;
		LazyLoadedValue oabFieldsValue;
		LazyLoadedValue dateOfBirthValue;
		LazyLoadedValue dadosEleitoraisValue;
		LazyLoadedValue titulo;
		LazyLoadedValue nis;
		LazyLoadedValue registroIdentidadeCivil;
		LazyLoadedValue matricula;

		/// <summary>
		/// Constructs an instance from the certificate.
		/// </summary>
		/// <param name="certificate">The certificate to get fields from.</param>
		public IcpBrasilCertificateFields(PKCertificate certificate) {
			this.certificate = certificate;
			
			// Any failure while reading is logged and swallowed, so a malformed certificate yields
			// an instance whose fields are null and whose three classification flags are false.
			try {
				X509Extension subjectAlternativeNameExtension;
				// A certificate without a SAN extension, or one whose SAN fails to decode, leaves
				// subjectAlternativeName null; every SAN lookup then returns null.
				if (certificate.Extensions.TryGet(Oids.X509ExtensionSubjectAlternativeName, out subjectAlternativeNameExtension)) {
					try {
						this.subjectAlternativeName = GeneralNames.Decode(subjectAlternativeNameExtension.ValueEncoded);
					} catch (Exception exc) {
						Logger.Warning(exc, @"Error decoding SubjectAlternativeName");
					}
				}

				if (subjectAlternativeName != null) {
					// The markers must be read before classifySubject, which decides PF, PJ or
					// Aplicacao from them; the type-specific fields are read only afterwards
					// because they depend on that decision.
					readSanClassificationMarkers();
				}
				classifySubject();
				if (subjectAlternativeName != null) {
					readSanFieldsForSubjectType();
				}

			} catch (Exception exc) {
				Logger.Warning(exc, "Error getting fields from certificate");
			}
		}

		/// <summary>
		/// Strips dots, slashes and hyphens from a formatted serial, e.g. "12.345.678/0001-90"
		/// becomes "12345678000190".
		/// </summary>
		private static readonly System.Text.RegularExpressions.Regex rgxCnpj =
			new Regex("[./-]+");

		/// <summary>
		/// Reads the SAN markers for PF or PJ. Called once.
		/// </summary>
		private void readSanClassificationMarkers() {
			sanCertificadoPessoaFisicaDadosBasicos = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaFisicaDadosBasicos);
			sanCertificadoPessoaJuridicaNumeroINSS = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNumeroINSS);
			companyLegalName = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNomeEmpresarial);
			companyResponsibleData = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaJuridicaDadosResponsavel);
			sanCertificadoPessoaJuridicaNomeResponsavel = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNomeResponsavel);
		}

		/// <summary>
		/// Reads SAN fields depending on whether the subject is PF or PJ. Called once.
		/// </summary>
		private void readSanFieldsForSubjectType() {
			sanNomeSocial = getOtherNameString(Oids.IcpBrasil.SanNomeSocial);
			if (IsPessoaFisica) {
				serializedFieldsFromSan = sanCertificadoPessoaFisicaDadosBasicos;
				sanCertificadoPessoaFisicaNumeroINSS = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaFisicaNumeroINSS);
				sanCertificadoPessoaFisicaNumeroRegistroIdentidadeCivil = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaFisicaNumeroRegistroIdentidadeCivil);
				sanCertificadoPessoaFisicaDadosEleitorais = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaFisicaDadosEleitorais);
				sanCertificadoPessoaFisicaNumeroSigepe = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaFisicaNumeroSigepe);
			} else if (IsPessoaJuridica) {
				serializedFieldsFromSan = companyResponsibleData;
				sanCertificadoPessoaFisicaNumeroINSS = sanCertificadoPessoaJuridicaNumeroINSS;
				companyCNPJ = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNumeroCNPJ);
			} else if (IsAplicacao) {
				serializedFieldsFromSan = companyResponsibleData;
				companyCNPJ = getOtherNameString(Oids.IcpBrasil.SanCertificadoPessoaJuridicaNumeroCNPJ);
			}
		}

		/// <summary>
		/// Classifies the certificate as PF or PJ.
		/// </summary>
		private void classifySubject() {
			// Precedence matters: a PF marker wins over the PJ INSS marker, which wins over a
			// legal company name, which wins over responsible-person data. At most one flag is
			// ever set.
			if (sanCertificadoPessoaFisicaDadosBasicos != null) {
				isPessoaFisica = true;
				return;
			}

			if (sanCertificadoPessoaJuridicaNumeroINSS != null) {
				isPessoaJuridica = true;
				return;
			}

			if (companyLegalName != null) {
				isAplicacao = true;
				return;
			}

			if (sanCertificadoPessoaJuridicaNomeResponsavel != null || companyResponsibleData != null) {
				isPessoaJuridica = true;
				return;
			}

			// Without any SAN marker the policy-derived type decides; types not listed leave all
			// three flags false.
			switch (CertificateType) {
			case CertificateTypes.A3:
			case CertificateTypes.A4:
				isPessoaFisica = true;
				break;

			case CertificateTypes.SE_S:
			case CertificateTypes.SE_H:
				isPessoaJuridica = true;
				break;

			case CertificateTypes.AE_S:
			case CertificateTypes.AE_H:
				isAplicacao = true;
				break;

			default:
				break;
			}
		}

		/// <summary>
		/// Gets a string from an OtherName value.
		/// </summary>
		/// <param name="otherNameOid">The OID of the OtherName value.</param>
		/// <returns>The string, or null if the OID is not present or the value cannot be converted.</returns>
		private string getOtherNameString(string otherNameOid) {
			if (subjectAlternativeName == null) return null;

			var otherName = subjectAlternativeName.FindOtherName(otherNameOid);
			if (otherName == null) return null;

			return getNameString(otherName);
		}

		/// <summary>
		/// Gets whether the subject is a Pessoa Física.
		/// </summary>
		public bool IsPessoaFisica => isPessoaFisica;

		/// <summary>
		/// Gets whether the subject is a Pessoa Jurídica.
		/// </summary>
		public bool IsPessoaJuridica => isPessoaJuridica;

		/// <summary>
		/// Gets whether the certificate is a Certificado de Aplicação.
		/// </summary>
		public bool IsAplicacao => isAplicacao;

		/// <summary>
		/// Gets the subject's CPF.
		/// </summary>
		private string getCPF() {
			if (IsPessoaFisica) {
				var serial = getSubjectSerialNumber(11, true);
				if (serial != null) return serial;
			}
			// The serialized SAN block holds the CPF at offset 8, 11 characters long, right after
			// the 8-character birth date. An all-zero CPF is treated as absent. A block shorter
			// than 19 characters throws here.
			if (serializedFieldsFromSan != null && serializedFieldsFromSan.Substring(8,11) != string.Empty.PadRight(11, '0')) {
				return serializedFieldsFromSan.Substring(8, 11);
			}
			// Fallback for a common name ending in ":" plus 11 digits, e.g. "MARIA
			// SILVA:01234567890" gives "01234567890".
			var match = Regex.Match(certificate.SubjectName.CommonName ?? string.Empty, @":(\d{11})$");
			if (match.Success) return match.Groups[1].Value;

			if (!string.IsNullOrEmpty(certificate.SubjectName.OrganizationUnit)) {
				match = Regex.Match(certificate.SubjectName.OrganizationUnit, @"^CPF=(\d{11})$");
				if (match.Success) return match.Groups[1].Value;
			}

			return null;
		}

		/// <summary>
		/// Gets the subject's CPF with proper formatting, e.g., "012.345.678-99".
		/// </summary>
		private string getCpfFormatted() {
			// A value that is not 11 characters long is returned unformatted, and null stays null.
			if (string.IsNullOrEmpty(CPF) || CPF.Length != 11) return CPF;
			return CPF.Substring(0, 3) + @"." + CPF.Substring(3, 3) + @"." + CPF.Substring(6, 3) + @"-" + CPF.Substring(9, 2);
		}

		/// <summary>
		/// Gets the subject's CNPJ.
		/// </summary>
		private string getCnpj() {
			// A PF certificate never reports a CNPJ, even when one is present in the SAN.
			if (IsPessoaFisica) return null;
			if (IsSeloEletronico) {
				var serial = getSubjectSerialNumber(14, false);
				if (serial != null) return serial;
			}
			if (!string.IsNullOrEmpty(companyCNPJ)) return companyCNPJ;
			return null;
		}

		private string getSubjectSerialNumber(int serialLength, bool isCpf) {
			var serial = certificate.SubjectName.SerialNumber;
			if (string.IsNullOrEmpty(serial)) return null;

			// Formatting marks are removed, then the first three digits are dropped; e.g.
			// "ABC12345678901" is left alone by the digit rule, while "12312345678901" becomes
			// "12345678901".
			serial = rgxCnpj.Replace(serial, string.Empty);
			serial = System.Text.RegularExpressions.Regex.Replace(serial, @"^\d{3}", string.Empty);
			if (serial.Length != serialLength) return null;
			// The all-digit check applies only to CPF; a CNPJ serial is accepted at length 14 with
			// any characters.
			if (isCpf && !serial.All(char.IsDigit)) return null;

			return serial;
		}

		/// <summary>
		/// Gets the subject's CNPJ with proper formatting, e.g., "01.234.567/8901-23".
		/// </summary>
		private string getCnpjFormatted() {
			if (string.IsNullOrEmpty(Cnpj) || Cnpj.Length != 14) return Cnpj;
			return Cnpj.Substring(0,2) + @"." + Cnpj.Substring(2,3) + @"." + Cnpj.Substring(5,3) + @"/" + Cnpj.Substring(8,4) + @"-" + Cnpj.Substring(12,2);
		}

		/// <summary>
		/// Gets the subject's responsible data.
		/// </summary>
		private string getResponsavel() {
			// For PF the responsible person is the holder, so the name comes from the common name
			// with its trailing ":id" removed.
			if (IsPessoaFisica) return getSubjectCommonNameWithoutId();

			if (sanCertificadoPessoaJuridicaNomeResponsavel != null) return sanCertificadoPessoaJuridicaNomeResponsavel;

			return null;
		}

		/// <summary>
		/// Gets the subject's "nome social" (social name).
		/// </summary>
		public string NomeSocial {
			get {
				if (!string.IsNullOrEmpty(sanNomeSocial)) return sanNomeSocial;
				return null;
			}
		}

		/// <summary>
		/// Gets the subject's company name.
		/// </summary>
		private string getCompanyName() {
			// An Aplicacao certificate without a legal name returns null, because only PJ falls
			// back to the common name.
			if (IsAplicacao && !string.IsNullOrEmpty(companyLegalName)) return companyLegalName;
			if (IsPessoaJuridica) return getSubjectCommonNameWithoutId();
			return null;
		}

		/// <summary>
		/// Gets the subject's date of birth.
		/// </summary>
		private DateTime? getDateOfBirth() {
			// The first 8 characters are a date of birth as DDMMYYYY. An all-zero date means
			// absent, and any non-digit character also yields null.
			if (serializedFieldsFromSan?.Length >= 8) {
				var dma = serializedFieldsFromSan.Substring(0, 8);
				if (dma.All(c => char.IsDigit(c)) && dma.Any(c => c != '0')) {
					var y = int.Parse(dma.Substring(4));
					var m = int.Parse(dma.Substring(2, 2));
					var d = int.Parse(dma.Substring(0, 2));

					// Test if the date is in MMDDYYYY format (common)
					if (m > 12 && m <= 31 && d <= 12) {
						return new DateTime(y, d, m);
					} else {
						return new DateTime(y, m, d);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets an enum value with the certificate type.
		/// </summary>
		private CertificateTypes getCertificateType() {
			// Only the first policy is checked. Prefixes are tested in order, so a prefix that
			// starts another prefix must be tested after it.
			var certificatePolicyExtension = certificate.Extensions.GetCertificatePolicies().ListFirstOrDefault();
			if (certificatePolicyExtension != null) {
				var policyOid = certificatePolicyExtension.PolicyId;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateA1)) return CertificateTypes.A1;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateA2)) return CertificateTypes.A2;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateA3)) return CertificateTypes.A3;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateA4)) return CertificateTypes.A4;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateS1)) return CertificateTypes.S1;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateS2)) return CertificateTypes.S2;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateS3)) return CertificateTypes.S3;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateS4)) return CertificateTypes.S4;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateT3)) return CertificateTypes.T3;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateT4)) return CertificateTypes.T4;
				// A CA certificate carrying the SE_S policy prefix is not itself a seal and is
				// reported as Unknown.
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateSE_S)) return certificate.IsCA ? CertificateTypes.Unknown : CertificateTypes.SE_S;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateSE_H)) return CertificateTypes.SE_H;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateAE_S)) return CertificateTypes.AE_S;
				if (policyOid.StartsWith(Oids.IcpBrasil.PrefixCertificateAE_H)) return CertificateTypes.AE_H;
			}

			return CertificateTypes.Unknown;
		}

		/// <summary>
		/// Certificate type.
		/// </summary>
		public enum CertificateTypes {
			/// <summary>
			/// Undefined.
			/// </summary>
			Unknown,

			/// <summary>
			/// Signature certificate for persons with 1 year validity.
			/// </summary>
			A1,

			/// <summary>
			/// Signature certificate for persons with 2 years validity.
			/// </summary>
			A2,

			/// <summary>
			/// Signature certificate for persons stored in a SmartCard, with 3 years validity.
			/// </summary>
			A3,

			/// <summary>
			/// Signature certificate for persons with 4 years validity.
			/// </summary>
			A4,

			/// <summary>
			/// Confidentiality certificate for persons with 1 year validity.
			/// </summary>
			S1,

			/// <summary>
			/// Confidentiality certificate for persons with 2 years validity.
			/// </summary>
			S2,

			/// <summary>
			/// Confidentiality certificate for persons stored in a SmartCard, with 3 years validity.
			/// </summary>
			S3,

			/// <summary>
			/// Confidentiality certificate for persons with 4 years validity.
			/// </summary>
			S4,

			/// <summary>
			/// Certificate issued to OMs with 3 years validity and private key in FIPS 140-2 Level 3 crypto-device.
			/// </summary>
			T3,

			/// <summary>
			/// Certificate issued to OMs with 4 years validity and private key in FIPS 140-2 Level 3 crypto-device.
			/// </summary>
			T4,

			/// <summary>
			/// Selo Eletrônico (electronic seal) with software key.
			/// </summary>
			SE_S,

			/// <summary>
			/// Selo Eletrônico (electronic seal) with HSM key.
			/// </summary>
			SE_H,

			/// <summary>
			/// Automatic Document Signature Certificate (in software).
			/// </summary>
			AE_S,

			/// <summary>
			/// Automatic Document Signature Certificate (in HSM).
			/// </summary>
			AE_H,
		}
		
		/// <summary>
		/// Gets whether the certificate is an SE.
		/// </summary>
		public bool IsSeloEletronico {
			get {
				var t = CertificateType;
				return t == CertificateTypes.SE_S || t == CertificateTypes.SE_H;
			}
		}

		/// <summary>
		/// Gets the RG fields from the serializedFieldsFromSan, or null if not available.
		/// </summary>
		/// <returns>Tuple&lt;RG Number, RG Issuer, RG UF&gt;</returns>
		private Tuple<string, string, string> getRGFields() {
			if (serializedFieldsFromSan == null) return null;

			// The layout from offset 30 is a 15-character RG number, then the issuer, then a
			// 2-character UF at the end. The issuer and UF are read only when more than 17
			// characters remain.
			var rg = serializedFieldsFromSan.Substring(30);
			var rgNumber = removeLeadingZeroes(rg.Substring(0, 15));
			// An all-zero or non-numeric RG number is treated as absent.
			if (rgNumber == string.Empty) return null;
			string rgIssuer = null;
			string rgUF = null;
			if (rg.Length > 17) {
				rgIssuer = rg.Substring(15, rg.Length - 17);
				rgUF = rg.Substring(rg.Length - 2, 2);
			}

			return Tuple.Create(rgNumber, rgIssuer, rgUF);
		}

		/// <summary>
		/// Gets the OAB fields from the subjectAlternativeName, or null if not available.
		/// </summary>
		private Tuple<string, string> getOabFields() {
			if (subjectAlternativeName == null) return null;

			var otherName = subjectAlternativeName.FindOtherName(Oids.IcpBrasil.SanInscricaoOab);
			if (otherName == null) return null;

			var fullString = getNameString(otherName);
			// OAB data is a 7-character number followed by a 2-character UF; anything shorter is
			// rejected. A value that is neither an octet string nor a printable string makes
			// fullString null and throws here.
			if (fullString.Length < 9) throw new Exception(@"Invalid OAB fields: " + fullString);

			var oabNumber = removeLeadingZeroes(fullString.Substring(0, 7));
			if (oabNumber == string.Empty) return null;

			var oabUF = fullString.Substring(7, 2);

			return Tuple.Create(oabNumber, oabUF);
		}

		/// <summary>
		/// Gets the dados eleitorais from the sanCertificadoPessoaFisicaDadosEleitorais; empty if not available.
		/// </summary>
		private DadosEleitorais getDadosEleitorais() {
			var d = new DadosEleitorais();
			if (string.IsNullOrEmpty(sanCertificadoPessoaFisicaDadosEleitorais)) return d;

			var start = 0;

			// Fixed layout: a 12-character titulo, a 3-character zona, a 4-character secao, then
			// the municipio, with a 2-character UF at the end. An all-zero titulo means absent. A
			// value shorter than 19 characters throws.
			var titulo = sanCertificadoPessoaFisicaDadosEleitorais.Substring(start, 12);
			start += 12;
			if (titulo == new string('0', 12)) return d;
			d.Titulo = titulo;
			
			d.ZonaEleitoral = sanCertificadoPessoaFisicaDadosEleitorais.Substring(start, 3);
			start += 3;

			d.SecaoEleitoral = sanCertificadoPessoaFisicaDadosEleitorais.Substring(start, 4);
			start += 4;

			var rest = sanCertificadoPessoaFisicaDadosEleitorais.Substring(start, sanCertificadoPessoaFisicaDadosEleitorais.Length - start);
			if (string.IsNullOrEmpty(rest)) return d;

			// A remainder of a single character throws, because two characters are needed for the
			// UF.
			d.UF = rest.Substring(rest.Length - 2, 2);
			d.Municipio = rest.Substring(0, rest.Length - 2);

			return d;
		}

		/// <summary>
		/// If we don't have the responsible data fields stored in the certificate, we try
		/// to obtain from the subject commonName field.
		/// </summary>
		/// <returns>The subject commonName field, or null if not available.</returns>
		private string getSubjectCommonNameWithoutId() {
			if (!string.IsNullOrEmpty(certificate.SubjectName.CommonName)) {
				// Greedy match strips only the final ":digits" suffix, e.g. "ACME
				// LTDA:12345678000190" gives "ACME LTDA". A name without that suffix is returned
				// as is.
				var match = Regex.Match(certificate.SubjectName.CommonName, @"^(.+):\d+$");
				if (match.Success) return match.Groups[1].Value;
			}
			return certificate.SubjectName.CommonName;
		}

		private string getNameString(OtherName otherName) {
			var asOctetString = otherName.ValueAsn1 as Asn1OctetString;
			// Octet-string values are decoded as UTF-8; any other ASN.1 type except
			// PrintableString yields null.
			if (asOctetString != null) return System.Text.Encoding.UTF8.GetString(asOctetString.GetOctets());

			var asDerPrintableString = otherName.ValueAsn1 as DerPrintableString;
			if (asDerPrintableString != null) return asDerPrintableString.GetString();

			return null;
		}

		private static string removeLeadingZeroes(string str) {
			// Returns an empty string when the input is not all digits or is all zeroes, which
			// every caller treats as an absent field.
			return System.Text.RegularExpressions.Regex.Match(str, @"^0*(\d*)$").Groups[1].Value;
		}
		
		private string getTitulo() {
			if (serializedFieldsFromSan == null) {
				return null;
			}
			// The titulo here is the 11 characters at offset 19 of the basic-data block, between
			// the CPF and the RG.
			string title = removeLeadingZeroes(serializedFieldsFromSan.Substring(19, 11));
			if (title == string.Empty) return null;
			return title;
		}

		private string getINSS() {
			// Each numeric field uses its own all-zero length as a "not present" sentinel: 12
			// characters for INSS, 11 for the civil identity number, 10 for Sigepe.
			if (string.IsNullOrEmpty(sanCertificadoPessoaFisicaNumeroINSS) || sanCertificadoPessoaFisicaNumeroINSS == new string('0', 12)) return null;
			return sanCertificadoPessoaFisicaNumeroINSS;
		}

		private string getRegistroIdentidadeCivil() {
			if (string.IsNullOrEmpty(sanCertificadoPessoaFisicaNumeroRegistroIdentidadeCivil) || sanCertificadoPessoaFisicaNumeroRegistroIdentidadeCivil == new string('0', 11)) return null;
			return sanCertificadoPessoaFisicaNumeroRegistroIdentidadeCivil;
		}

		private string getSigepe() {
			if (string.IsNullOrEmpty(sanCertificadoPessoaFisicaNumeroSigepe) || sanCertificadoPessoaFisicaNumeroSigepe == new string('0', 10)) return null;
			// Surrounding spaces are trimmed before leading zeros are removed, e.g. " 0001234567"
			// gives "1234567".
			return sanCertificadoPessoaFisicaNumeroSigepe.Trim().TrimStart('0');
		}

		/// <summary>
		/// Voter registration data.
		/// </summary>
		private sealed class DadosEleitorais {
			public string Titulo { get; set; }
			public string ZonaEleitoral { get; set; }
			public string SecaoEleitoral { get; set; }
			public string Municipio { get; set; }
			public string UF { get; set; }
		}
	}
}
