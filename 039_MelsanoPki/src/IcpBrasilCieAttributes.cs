using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;

namespace Melsano.Pki {
	/// <summary>
	/// ICP-Brasil student identity attribute (2.16.76.1.10.1) of the student identification card (CIE)
	/// attribute certificate: an OCTET STRING with, in order, the date of birth (8, ddMMyyyy), the CPF
	/// (11), the registration number (15) and the RG number (15), zero-filled on the left, then the RG
	/// issuer and its state (up to 10, the state being the last 2).
	/// </summary>
	public class CieStudentIdentity {

		public const string Oid = "2.16.76.1.10.1";

		public DateTime? DataNascimento { get; set; }
		public string Cpf { get; set; }
		public string Matricula { get; set; }
		public string RG { get; set; }
		public string RGEmissor { get; set; }
		public string RGEmissorUF { get; set; }

		/// <summary>
		/// The attribute value, DER-encoded.
		/// </summary>
		public byte[] Encode() {
			var value = (DataNascimento?.ToString("ddMMyyyy", CultureInfo.InvariantCulture) ?? new string('0', 8))
				+ CieFields.Number(Cpf, 11) + CieFields.Number(Matricula, 15) + CieFields.Number(RG, 15)
				+ (RGEmissor ?? "") + (RGEmissorUF ?? "");
			return CieFields.Encode(value);
		}

		/// <summary>
		/// Reads the attribute of an attribute certificate (null when it has none).
		/// </summary>
		public static CieStudentIdentity Decode(X509Attributes attributes) {
			var value = CieFields.Decode(attributes, Oid);
			if (value == null) {
				return null;
			}
			var date = value.Substring(0, 8);
			var issuerAndState = value.Length > 49 ? value.Substring(49) : "";
			return new CieStudentIdentity {
				DataNascimento = date.All(c => c == '0') ? null : DateTime.ParseExact(date, "ddMMyyyy", CultureInfo.InvariantCulture),
				Cpf = CieFields.Field(value, 8, 11),
				Matricula = CieFields.Field(value, 19, 15).TrimStart('0'),
				RG = CieFields.Field(value, 34, 15).TrimStart('0'),
				RGEmissor = issuerAndState.Length > 2 ? issuerAndState.Substring(0, issuerAndState.Length - 2) : null,
				RGEmissorUF = issuerAndState.Length >= 2 ? issuerAndState.Substring(issuerAndState.Length - 2) : null,
			};
		}
	}

	/// <summary>
	/// ICP-Brasil student course attribute (2.16.76.1.10.2) of the CIE attribute certificate: an OCTET
	/// STRING with, in order, the institution (40), the degree (15), the course (30) and the
	/// institution's city (20), filled with spaces on the right, then its state (2).
	/// </summary>
	public class CieStudentData {

		public const string Oid = "2.16.76.1.10.2";

		public string InstituicaoEnsino { get; set; }
		public string GrauEscolaridade { get; set; }
		public string Curso { get; set; }
		public string InstituicaoEnsinoCidade { get; set; }
		public string InstituicaoEnsinoUF { get; set; }

		public byte[] Encode() {
			return CieFields.Encode(CieFields.Text(InstituicaoEnsino, 40) + CieFields.Text(GrauEscolaridade, 15) + CieFields.Text(Curso, 30)
				+ CieFields.Text(InstituicaoEnsinoCidade, 20) + CieFields.Text(InstituicaoEnsinoUF, 2));
		}

		public static CieStudentData Decode(X509Attributes attributes) {
			var value = CieFields.Decode(attributes, Oid);
			if (value == null) {
				return null;
			}
			return new CieStudentData {
				InstituicaoEnsino = CieFields.Field(value, 0, 40).TrimEnd(),
				GrauEscolaridade = CieFields.Field(value, 40, 15).TrimEnd(),
				Curso = CieFields.Field(value, 55, 30).TrimEnd(),
				InstituicaoEnsinoCidade = CieFields.Field(value, 85, 20).TrimEnd(),
				InstituicaoEnsinoUF = CieFields.Field(value, 105, 2).TrimEnd(),
			};
		}
	}

	/// <summary>
	/// The fixed-width fields of the CIE attributes, one byte per character (ISO-8859-1).
	/// </summary>
	internal static class CieFields {

		private static readonly Encoding latin1 = Encoding.Latin1;

		public static string Number(string value, int length) {
			value = value ?? "";
			if (value.Length > length) {
				throw new ArgumentException(string.Format("The value '{0}' is longer than {1} positions", value, length));
			}
			return value.PadLeft(length, '0');
		}

		public static string Text(string value, int length) {
			value = value ?? "";
			return value.Length > length ? value.Substring(0, length) : value.PadRight(length, ' ');
		}

		public static string Field(string value, int start, int length) {
			return value.Length <= start ? "" : value.Substring(start, Math.Min(length, value.Length - start));
		}

		public static byte[] Encode(string value) {
			return new DerOctetString(latin1.GetBytes(value)).GetDerEncoded();
		}

		public static string Decode(X509Attributes attributes, string oid) {
			var attribute = attributes?.Get(oid, false);
			if (attribute == null || attribute.EncodedValues.Count == 0) {
				return null;
			}
			var obj = Asn1Object.FromByteArray(attribute.EncodedValues[0]);
			return obj is Asn1OctetString octets ? latin1.GetString(octets.GetOctets()) : ((IAsn1String)obj).GetString();
		}
	}
}
