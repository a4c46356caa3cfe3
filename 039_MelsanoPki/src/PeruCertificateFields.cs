using System;
using System.Text.RegularExpressions;

namespace Melsano.Pki
{
	/// <summary>
	/// Fields of certificates issued in Peru: the holder's DNI (8 digits) and the company's RUC
	/// (11 digits), read from the subject serial number and organization identifier, written
	/// either as "DNI 12345678" / "RUC 20123456789" or in the ETSI form "PNOPE-12345678" /
	/// "VATPE-20123456789". A field not found is null.
	/// </summary>
	public class PeruCertificateFields
	{
		private readonly PKCertificate _Cert;

		internal PeruCertificateFields(PKCertificate cert)
		{
			_Cert = cert;
		}

		public string DNI => find(_Cert.SubjectName.SerialNumber, @"^(?:DNI|PNOPE)[\s:\-]*(\d{8})$");

		public string RUC => find(_Cert.SubjectName.OrganizationIdentifier, @"^(?:RUC|VATPE)[\s:\-]*(\d{11})$")
			?? find(_Cert.SubjectName.SerialNumber, @"^(?:RUC|VATPE)[\s:\-]*(\d{11})$");

		private static string find(string value, string pattern)
		{
			if (String.IsNullOrEmpty(value)) {
				return null;
			}
			var match = Regex.Match(value.Trim(), pattern, RegexOptions.IgnoreCase);
			return match.Success ? match.Groups[1].Value : null;
		}
	}
}
