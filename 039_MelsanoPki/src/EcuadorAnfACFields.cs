/*
 * Reads values that a certificate carries in custom extensions under one OID arc: a ten-digit
 * cedula, four further string extensions, and a certificate type taken from the certificate
 * policies. Each string getter looks up its extension and decodes the value as an ASN.1 string. It
 * returns null when the extension is missing, cannot be decoded, is empty, or reads "NULL".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	internal partial class EcuadorAnfACFields {
		private readonly PKCertificate certificate;
		LazyLoadedValue cedulaDeIdentidadValue;
		LazyLoadedValue certificateTypeValue;
		LazyLoadedValue extension6Value;
		LazyLoadedValue extension9Value;
		LazyLoadedValue extension7Value;
		LazyLoadedValue extension5Value;

		internal EcuadorAnfACFields(PKCertificate certificate) {
			this.certificate = certificate;
		}

		public enum CertificateTypes {
			Unknown,
			PersonaFisica,
			PersonaJuridica
		}

		private static readonly string personaFisicaPolicyOid = "1.3.6.1.4.1.39963.2.5.2.1";
		private static readonly string cedulaOid = "1.3.6.1.4.1.39963.2.2.8";
		private static readonly string extension6Oid = "1.3.6.1.4.1.39963.2.2.6";
		private static readonly string extension9Oid = "1.3.6.1.4.1.39963.2.2.9";
		private static readonly string extension7Oid = "1.3.6.1.4.1.39963.2.2.7";
		private static readonly string extension5Oid = "1.3.6.1.4.1.39963.2.2.5";
		private static Dictionary<string, CertificateTypes> policyTypes = new Dictionary<string, CertificateTypes>() {
			{ personaFisicaPolicyOid, CertificateTypes.PersonaFisica }
		};

		private string getCedulaDeIdentidad() {
			string cedula = getExtensionString(cedulaOid)?.Trim();
			// After trimming, the value must be exactly ten ASCII digits: " 1712345678 " is
			// returned as "1712345678", while a nine-digit value or one containing letters gives
			// null.
			if (string.IsNullOrEmpty(cedula) || !validateCedulaLength(cedula)) {
				return null;
			}
			return cedula;
		}

		private CertificateTypes getCertificateType() {
			CertificateTypes type = CertificateTypes.Unknown;
			
			certificate.Extensions.GetCertificatePolicies().FirstOrDefault(delegate(CertificatePolicy policy) {
				// TryGetValue writes type on every call and resets it to Unknown on a miss. When
				// FirstOrDefault stops, type therefore holds the first mapped policy's type, or
				// Unknown if no policy matched.
				return policyTypes.TryGetValue(policy.PolicyId, out type);
			});

			// When no policy is mapped, a valid cedula, read through the CedulaDeIdentidad
			// property, is enough to classify the certificate as PersonaFisica.
			if (type == CertificateTypes.Unknown && !string.IsNullOrEmpty(CedulaDeIdentidad)) {
				type = CertificateTypes.PersonaFisica;
			}
			return type;
		}
		
				private bool tryGetEncodedExtension(string oid, out byte[] encoded) {
			encoded = null;
			X509Extension extension;
			if (certificate.Extensions.TryGet(oid, out extension)) {
				encoded = extension.ValueEncoded;
				return true;
			}
			return false;
		}
		
				private string getExtensionString(string oid) {
			byte[] encoded;
			if (!tryGetEncodedExtension(oid, out encoded)) {
				return null;
			}
			
			try {
				string value = Melsano.Pki.Asn1.Asn1Util.DecodeString(encoded);
				// A decoded literal "NULL" counts as absent, and the empty catch below turns any
				// decoding failure into null.
				return (!string.IsNullOrEmpty(value) && (value != "NULL")) ? value : null;
			}
			catch {}
			return null;
		}
		
		private bool validateCedulaLength(string cedula) {
			return Regex.IsMatch(cedula, "^[0-9]{10}$");
		}
		
		private string getExtension6String() {
			return getExtensionString(extension6Oid);
		}
		
		private string getExtension9String() {
			return getExtensionString(extension9Oid);
		}
		
		private string getExtension7String() {
			return getExtensionString(extension7Oid);
		}
		
		private string getExtension5String() {
			return getExtensionString(extension5Oid);
		}
	}
}
