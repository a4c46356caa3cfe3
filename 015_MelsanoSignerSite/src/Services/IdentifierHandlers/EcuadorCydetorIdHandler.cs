using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;

namespace Melsano.Signer.Site.Services.IdentifierHandlers {
	/// <summary>
	/// Formatting leaves both identifiers unchanged, and the certificate fields are passed through
	/// exactly as they are read.
	/// </summary>
	public class EcuadorCydetorIdHandler : IIdentifierHandler {
		public IdentifierType Type => IdentifierType.EquadorCydetor;

		public ErrorCodes MismatchErrorCode => ErrorCodes.FileReferenceIdentifierIsNotFromExpectedUser;

		public ErrorCodes NotExpectedErrorCode => ErrorCodes.FileReferenceIdentifierIsNotExpected;

		public string Name => "Cédula de Identidad";

		public string CompanyIdentifierName => "RUC";

		public string Format(string value) => value;

		public string FormatCompanyIdentifier(string value) => value;

		public (string Identifier, string Name) GetCompanyInfoFromPkCertificate(PKCertificate certificate) => (certificate.PkiEcuadorCydetor.Ruc, certificate.PkiEcuadorCydetor.RazonSocial);

		public string GetIdentifierFromPkCertificate(PKCertificate certificate) => certificate.PkiEcuadorCydetor.CedulaDeIdentidad;

		public bool IsValid(string value) {
			// An empty or blank value counts as valid, so callers must check for presence
			// themselves.
			if ( string.IsNullOrWhiteSpace( value ) )
				return true;

			// Only the first ten characters are checked, so any trailing characters are accepted.
			// A non-digit third character gives a value outside 0–6 and is rejected.
			if ( value.Length < 10 )
				return false;

			// AA - Dos dígitos correspondientes al código de la provincia
			if ( !int.TryParse( value.Substring( 0, 2 ), out var province ) || province < 1 || province > 24 )
				return false;

			// B - Tercer dígito corresponde a un numero entre 0 y 6.
			var third = value[ 2 ] - '0';
			if ( third < 0 || third > 6 )
				return false;

			return Validations.CheckMod10Number( value, 10 );
		}
		public bool IsValidCompanyIdentifier(string value) {

			// AA - Dos dígitos correspondientes al código de la provincia
			// B - Tercer dígito corresponde a un número entre 0 y 6 para personas naturales, 6 para entidades públicas y 9 para personas jurídicas y extranjeros sin cédula.
			// C - Cuarto digito corresponde a los números del 0 al 9.
			// D - Quinto digito corresponde a los números del 0 al 9.
			// E - Sexto digito corresponde a los números del 0 al 9.
			// F - Séptimo digito corresponde a los números del 0 al 9.
			// G - Octavo digito corresponde a los números del 0 al 9.
			// H - Noveno digito corresponde a los números del 0 al 9.
			// I - Décimo digito corresponde a los números del 0 al 9.
			// J – Digito verificador de los diez dígitos.
			// 001 - Campos fijos para completar los trece dígitos.

			if ( string.IsNullOrWhiteSpace( value ) )
				return true;

			List<int> digits;
			// Only exactly thirteen ASCII-style digits pass, so the digit parse below cannot throw
			// and digits[2] exists.
			if ( Regex.IsMatch( value, $"^\\d{{{13}}}$" ) )
				digits = value.Select( c => int.Parse( c.ToString() ) ).ToList();
			else
				return false;

			int dividend = int.Parse( value.Substring( 0, 2 ) );
			if ( dividend < 1 || dividend > 24 )
				return false;

			// Third digits 7 and 8 match no branch and fall through to false.
			if ( digits[ 2 ] < 6 )
				return validatePrincipalOrBranch( digits, 3 ) && Validations.CheckMod10Number( value.Substring( 0, 10 ), 10 );
			else if ( digits[ 2 ] == 6 )
				return validatePrincipalOrBranch( digits, 4 ) && Validations.CheckMod11Digits( digits.Take( 9 ).ToList(), publicSectorCoefficients );
			else if ( digits[ 2 ] == 9 )
				return validatePrincipalOrBranch( digits, 3 ) && Validations.CheckMod11Digits( digits.Take( 10 ).ToList(), legalPersonCoefficients );

			return false;
		}

		/// <summary>
		/// Requires the last numOfDigits digits to be non-zero in total, so a suffix of all zeros
		/// fails. For example, "001" passes and "000" fails.
		/// </summary>
		private bool validatePrincipalOrBranch(List<int> digits, int numOfDigits) =>
			digits.Skip( digits.Count - numOfDigits ).Take( numOfDigits ).Sum() != 0;

		/// <summary>
		/// The check-digit weights must stay in step with the slice lengths passed above: eight
		/// weights for the nine leading digits of a public-sector RUC, nine for the ten leading
		/// digits of a legal-person RUC.
		/// </summary>
		private readonly List<int> publicSectorCoefficients = new List<int>() { 3, 2, 7, 6, 5, 4, 3, 2 };
		private readonly List<int> legalPersonCoefficients = new List<int>() { 4, 3, 2, 7, 6, 5, 4, 3, 2 };

	}
}
