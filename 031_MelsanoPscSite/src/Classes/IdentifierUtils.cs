/*
 * Recognizes and checks Brazilian and Paraguayan person and company identifiers.
 * ParseIdentifierType tries formats in a fixed order: CPF, then CNPJ, then the CI and PAS
 * prefixes, then GUID, then RUC. It returns the first match and throws NotSupportedException when
 * none fits. For CPF and CNPJ it uses ValidateIdentifier's checksum attributes, so a string of the
 * right shape with a bad check digit is not taken as that type.
 */
using Melsano.DataAnnotations;
using Melsano.Psc.Api;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Melsano.Psc.Site.Classes;

public static class IdentifierUtils
{
	private static Regex ciRegex = new Regex(@"^(CI).*$");
	private static Regex pasRegex = new Regex(@"^(PAS).*$");
	/// <summary>
	/// Six to eight digits, an optional letter, then one final digit; "800123456" matches as
	/// "80012345" plus "6".
	/// </summary>
	private static Regex rucRegex = new Regex(@"^(\d{6,8})([A-Za-z]?)(\d)$");
	private static Regex cpfRegex = new Regex(@"^\d{11}$");
	private static Regex cnpjRegex = new Regex(@"^[A-Za-z0-9]{12}\d{2}$");

	public static bool ValidateIdentifier(string identifier, IdentifierTypes identifierType)
	{
		switch (identifierType) {
			case IdentifierTypes.Cpf:
				return new CpfAttribute().GetValidationResult(identifier, new ValidationContext(identifierType)) == ValidationResult.Success;
			case IdentifierTypes.Cnpj:
				return new CnpjAttribute().GetValidationResult(identifier, new ValidationContext(identifierType)) == ValidationResult.Success;
			case IdentifierTypes.CedulaIdentidad:
				// Cedula and passport values are accepted without any format check.
				return true;
			case IdentifierTypes.PasaporteImpar:
				return true;
			case IdentifierTypes.Ruc:
				return rucRegex.IsMatch(identifier);
			case IdentifierTypes.AmpliaId:
				return Guid.TryParse(identifier, out var _);
			default:
				return false;
		}
	}

	public static IdentifierTypes ParseIdentifierType(string identifier)
	{
		// Order matters: a valid CPF or CNPJ is claimed before the prefix, GUID and RUC checks are
		// reached.
		if (cpfRegex.IsMatch(identifier) && ValidateIdentifier(identifier, IdentifierTypes.Cpf)) {
			return IdentifierTypes.Cpf;
		} else if (cnpjRegex.IsMatch(identifier) && ValidateIdentifier(identifier, IdentifierTypes.Cnpj)) {
			return IdentifierTypes.Cnpj;
		} else if (ciRegex.IsMatch(identifier)) {
			return IdentifierTypes.CedulaIdentidad;
		} else if (pasRegex.IsMatch(identifier)) {
			return IdentifierTypes.PasaporteImpar;

		} else if (Guid.TryParse(identifier, out _)) {
			return IdentifierTypes.AmpliaId;
		}

		// Reached only after every earlier check failed. A nine-digit value such as "800123456"
		// lands here.
		if (rucRegex.IsMatch(identifier)) {
			return IdentifierTypes.Ruc;
		}

		throw new NotSupportedException("Identifier " + identifier + " has no match with an identifier type.");
	}
}
