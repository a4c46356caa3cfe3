/*
 * Pulls an eleven-digit CUIT or CUIL from the certificate subject's serial number.
 * decodeSerialNumber runs its parse at most once and caches the digits, which getCuit and getCuil
 * then return.
 */
using System;
using System.Text.RegularExpressions;

namespace Melsano.Pki
{
	/// <summary>
	/// Argentina-specific fields present in PKCertificate objects.
	/// </summary>
	public partial class ArgentinaCertificateFields
	{
		private readonly PKCertificate _Cert;
		private LazyLoadedValue _Cuit;
		private LazyLoadedValue _Cuil;
		private string _CuitAsString;
		private string _CuilAsString;

		private bool _SerialNumberIsDecoded;

		internal ArgentinaCertificateFields(PKCertificate cert)
		{
			_Cert = cert;
		}

		private void decodeSerialNumber()
		{
			// was it already decoded?
			if (_SerialNumberIsDecoded) {
				return;
			}

			try {

				var serialNumber = _Cert.SubjectName.SerialNumber;
				if (String.IsNullOrEmpty(serialNumber)) {
					return;
				}

				// Example: " cuit 20-12345678-9" becomes "cuit20123456789", and its last eleven
				// characters are all digits.
				var normalized = serialNumber.Trim().ToLower()
					.Replace("-", String.Empty)
					.Replace(" ", String.Empty);

				if (normalized.StartsWith("cuit") && Regex.IsMatch(normalized.Substring(4), @"^\d{11}$")) {
					_CuitAsString = normalized.Substring(4);
				} else if (normalized.StartsWith("cuil") && Regex.IsMatch(normalized.Substring(4), @"^\d{11}$")) {
					_CuilAsString = normalized.Substring(4);
				}

			} finally {

				// This is set in finally, so after an empty or unmatched serial number, or an
				// exception, later calls return null without parsing again.
				_SerialNumberIsDecoded = true;

			}
		}

		private string getCuit()
		{
			decodeSerialNumber();
			return _CuitAsString;
		}

		private string getCuil()
		{
			decodeSerialNumber();
			return _CuilAsString;
		}
	}
}
