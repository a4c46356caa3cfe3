using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Helpers the entities and services share (formatting of contacts, role groups, thumbprint hashes).
/// </summary>
public static class Util {

	public static string FormatCep(string cep) {
		// 01310100 becomes 01310-100.
		return Regex.Replace(cep, @"(\w{5})(\w{3})", "$1-$2");
	}

	public static string FormatPhoneNumber(string phone) {
		try {
			var phoneUtil = PhoneNumbers.PhoneNumberUtil.GetInstance();
			// With no default region, only numbers in international form (leading +) parse.
			var number = phoneUtil.Parse(phone, null);
			return phoneUtil.Format(number, PhoneNumbers.PhoneNumberFormat.NATIONAL);
		} catch {
			return phone;
		}
	}

	public static bool IsCoordinator(IEnumerable<Roles> roles) => roles != null && roles.Contains(Roles.Coordinator);

	public static bool IsAgent(IEnumerable<Roles> roles) => roles != null && roles.Any(r => r == Roles.ValidationAgent || r == Roles.ConfirmationAgent);

	public static HashAlgorithm GetHashAlgorithmByLength(int byteLength) => byteLength switch {
		20 => EngineUtil.CreateHashAlgorithm(HashAlgorithmName.SHA1),
		32 => EngineUtil.CreateHashAlgorithm(HashAlgorithmName.SHA256),
		48 => EngineUtil.CreateHashAlgorithm(HashAlgorithmName.SHA384),
		64 => EngineUtil.CreateHashAlgorithm(HashAlgorithmName.SHA512),
		_ => throw new NotSupportedException($"Unsupported hash length: {byteLength}"),
	};
}
