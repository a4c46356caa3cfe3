using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Melsano.Amplia.Api;
using Melsano.Pki;
using Melsano.Spa.Engine;
using Newtonsoft.Json;
using PkiNameModel = Melsano.Pki.Issuer.NameModel;

namespace Melsano.Amplia.Site.Classes
{
	/// <summary>
	/// Site helpers, written from their callers: only the members the site calls.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// The name a CA's certificate and CRLs are published under (used in URLs and file names):
		/// the CA name without diacritics, with every run of other than letters and digits made one '-'.
		/// </summary>
		public static string NormalizeCARepositoryName(string name)
			=> Regex.Replace(name.RemoveDiacritics() ?? string.Empty, "[^A-Za-z0-9]+", "-").Trim('-');

		public static List<string> DecodeKeywordsJson(string json)
			=> JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();

		/// <summary>
		/// Keywords are kept trimmed, without empty entries or repeats.
		/// </summary>
		public static List<string> NormalizeKeywords(IEnumerable<string> keywords)
			=> keywords?.Select(k => k?.Trim()).Where(k => !string.IsNullOrEmpty(k)).Distinct().ToList() ?? new List<string>();

		/// <summary>
		/// The content's MD5 digest in hex: what the 32-character digest columns and the blob checksums hold.
		/// </summary>
		public static string ComputeContentDigest(byte[] content) => EngineUtil.ConvertToHexString(System.Security.Cryptography.MD5.HashData(content));

		public static string ConvertToHexString(this byte[] content) => EngineUtil.ConvertToHexString(content);

		public static string RemovePunctuation(string s) => s.RemovePunctuation();

		/// <summary>
		/// The first of the values that is neither null nor empty.
		/// </summary>
		public static string Coalesce(params string[] values) => values.FirstOrDefault(v => !string.IsNullOrEmpty(v));

		/// <summary>
		/// Removes diacritics as Spanish writes names: the letter ñ (and Ñ) is kept.
		/// </summary>
		public static string RemoveDiacriticsEs(string s)
			=> s == null ? null : string.Join("ñ", s.Split('ñ').Select(p => string.Join("Ñ", p.Split('Ñ').Select(q => q.RemoveDiacritics()))));

		/// <summary>
		/// Characters not allowed in file names become '_'.
		/// </summary>
		public static string SanitizeFileName(string name)
			=> new string((name ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());

		/// <summary>
		/// Dates come either as yyyy-MM-dd or day first (dd/MM/yyyy); empty means no date.
		/// </summary>
		public static DateTime? ParseDateStr(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return null;
			return DateTime.ParseExact(s.Trim(), new[] { "yyyy-MM-dd", "dd/MM/yyyy", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssK" }, CultureInfo.InvariantCulture, DateTimeStyles.None).Date;
		}

		public static bool IsValidCpf(string cpf, bool normalize = true)
		{
			var digits = normalize ? cpf?.RemovePunctuation() : cpf;
			if (digits == null || !Regex.IsMatch(digits, @"^\d{11}$") || digits.Distinct().Count() == 1)
				return false;
			return checkDigit(digits, 9, 10) == digits[9] - '0' && checkDigit(digits, 10, 11) == digits[10] - '0';
		}

		public static bool IsValidCnpj(string cnpj, bool ignorePunctuation = true)
		{
			var digits = ignorePunctuation ? cnpj?.RemovePunctuation() : cnpj;
			if (digits == null || !Regex.IsMatch(digits, @"^\d{14}$") || digits.Distinct().Count() == 1)
				return false;
			int dv(int count)
			{
				var weights = count == 12 ? new[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 } : new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
				var sum = Enumerable.Range(0, count).Sum(i => (digits[i] - '0') * weights[i]);
				var r = sum % 11;
				return r < 2 ? 0 : 11 - r;
			}
			return dv(12) == digits[12] - '0' && dv(13) == digits[13] - '0';
		}

		// CPF check digit over the first count digits, weights starting at firstWeight.
		private static int checkDigit(string digits, int count, int firstWeight)
		{
			var sum = Enumerable.Range(0, count).Sum(i => (digits[i] - '0') * (firstWeight - i));
			var r = sum * 10 % 11;
			return r == 10 ? 0 : r;
		}

		public static string FormatCpf(string cpf)
		{
			var d = cpf?.RemovePunctuation();
			return d?.Length == 11 ? $"{d[..3]}.{d[3..6]}.{d[6..9]}-{d[9..]}" : cpf;
		}

		public static string FormatCnpj(string cnpj)
		{
			var d = cnpj?.RemovePunctuation();
			return d?.Length == 14 ? $"{d[..2]}.{d[2..5]}.{d[5..8]}/{d[8..12]}-{d[12..]}" : cnpj;
		}

		/// <summary>
		/// A Paraguay RUC: 6 to 8 digits, an optional letter, then one check digit (weights from the
		/// digit count down to 1; the sum must be divisible by 11, or by 11 after adding 10 when the check digit is 0).
		/// </summary>
		public static bool IsValidParaguayRuc(string ruc)
		{
			if (string.IsNullOrWhiteSpace(ruc))
				return false;
			var match = Regex.Match(ruc, @"^(\d{6,8})([A-Za-z]?)(\d)$");
			if (!match.Success)
				return false;
			var digits = $"{match.Groups[1]}{match.Groups[3]}".Select(c => c - '0').ToList();
			var sum = digits.Select((d, i) => d * (digits.Count - i)).Sum();
			return sum % 11 == 0 || (digits[^1] == 0 && (sum + 10) % 11 == 0);
		}

		public static List<TEnum> ParseEnumList<TEnum>(this string list) where TEnum : struct
			=> (list ?? throw new ArgumentNullException(nameof(list))).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
				.Select(f => Enum.Parse<TEnum>(f, ignoreCase: true)).ToList();

		public static KeyUsage ParseKeyUsage(KeyUsages usage) => Enum.Parse<KeyUsage>(usage.ToString());

		public static ExtendedKeyUsage ParseExtendedKeyUsage(ExtendedKeyUsages usage) => Enum.Parse<ExtendedKeyUsage>(usage.ToString());

		/// <summary>
		/// The API type of a certificate's QcType; a type this API does not name gives null.
		/// </summary>
		public static QualifiedCertificateTypes? ParseQualifiedCertificateType(QualifiedCertificateType type)
			=> type.Equals(QualifiedCertificateType.ElectronicSignature) ? QualifiedCertificateTypes.ElectronicSignature
			: type.Equals(QualifiedCertificateType.ElectronicSeal) ? QualifiedCertificateTypes.ElectronicSeal
			: type.Equals(QualifiedCertificateType.WebsiteAuthentication) ? QualifiedCertificateTypes.WebsiteAuthentication
			: null;

		/// <summary>
		/// No list means no constraint (null); an empty list allows no medium.
		/// </summary>
		public static KeyMediaFlags? ParseKeyMediaConstraints(IEnumerable<KeyMedia> media)
			=> media?.Aggregate(KeyMediaFlags.None, (f, m) => f | ParseKeyMedia(m));

		public static KeyMediaFlags ParseKeyMedia(KeyMedia media) => media switch {
			KeyMedia.PC => KeyMediaFlags.PC,
			KeyMedia.CryptoDevice => KeyMediaFlags.CryptoDevice,
			KeyMedia.Mobile => KeyMediaFlags.Mobile,
			KeyMedia.Cloud => KeyMediaFlags.Cloud,
			_ => throw new ArgumentException($"Unknown key media {media}"),
		};

		/// <summary>
		/// PEM (any header) or plain Base64; anything else throws FormatException.
		/// </summary>
		public static byte[] DecodePemOrBase64(string s)
			=> Convert.FromBase64String(Regex.Replace(s ?? throw new FormatException("No content"), "-----[^-]+-----|\\s", ""));

		/// <summary>
		/// Certificates are stored as issued; attribute certificates are told apart by their kind.
		/// </summary>
		public static Melsano.Pki.Certificate DecodeCertificate(byte[] content, CertificateKinds kind)
			=> kind == CertificateKinds.Attribute ? AttributeCertificate.Decode(content) : PKCertificate.Decode(content);

		/// <summary>
		/// A certificate given by a client (DER, or PEM/Base64 text).
		/// </summary>
		public static PKCertificate DecodeExternalCertificate(byte[] content)
		{
			try
			{
				return PKCertificate.Decode(content);
			}
			catch (Exception ex)
			{
				throw new ApiException(ErrorCodes.BadPemOrBase64, "The certificate given could not be decoded", innerException: ex);
			}
		}

		public static string GetCertificateFileName(Melsano.Pki.Certificate cert)
			=> SanitizeFileName((cert as PKCertificate)?.SubjectName?.CommonName ?? "certificate") + (cert is AttributeCertificate ? ".ac" : ".cer");

		public static string GetCertificateContentType(Melsano.Pki.Certificate cert)
			=> cert is AttributeCertificate ? "application/pkix-attr-cert" : "application/pkix-cert";

		public static string GetCrlFileName(Entities.Crl crl) => $"crl-{crl.Number}.crl";

		public static NameGeneratorTypePolicies ToTypePolicy(NameTypeStrategies? strategy) => strategy switch {
			NameTypeStrategies.PrintableStringsOnly => NameGeneratorTypePolicies.PrintableStringsOnly,
			NameTypeStrategies.Utf8StringsWhenPossible => NameGeneratorTypePolicies.Utf8StringsWhenPossible,
			_ => NameGeneratorTypePolicies.Utf8StringsWhenNecessary,
		};

		public static Name GenerateName(NameModel subject, NameTypeStrategies? strategy)
			=> string.IsNullOrEmpty(subject.DNString)
				? NameGenerator.GenerateFromModel(toPki(subject), ToTypePolicy(strategy))
				: NameGenerator.GenerateFromDNString(subject.DNString, ToTypePolicy(strategy));

		/// <summary>
		/// Subject (a name model) wins over SubjectName (the older name spec) when both are given.
		/// </summary>
		public static Name GenerateName(NameSpec2 subject, NameSpec subjectName)
			=> GenerateNameOrNull(subject, subjectName) ?? throw new ApiException(ErrorCodes.InvalidRequest, "A subject name is required");

		public static Name GenerateNameOrNull(NameSpec2 subject, NameSpec subjectName)
		{
			if (subject != null)
				return GenerateName(subject, subject.TypeStrategy);
			if (subjectName != null)
				return NameGenerator.GenerateFromModel(new PkiNameModel {
					CommonName = subjectName.CommonName, Surname = subjectName.Surname, SerialNumber = subjectName.SerialNumber,
					Country = subjectName.Country, Locality = subjectName.Locality, StateName = subjectName.StateName,
					StreetAddress = subjectName.StreetAddress, Organization = subjectName.Organization,
					OrganizationalUnit = subjectName.OrganizationalUnits ?? new List<string>(), Title = subjectName.Title,
					BusinessCategory = subjectName.BusinessCategory, PostalCode = subjectName.PostalCode,
					TelephoneNumber = subjectName.TelephoneNumber, GivenName = subjectName.GivenName, Initials = subjectName.Initials,
					GenerationQualifier = subjectName.GenerationQualifier, DNQualifier = subjectName.DNQualifier,
					Pseudonym = subjectName.Pseudonym, EmailAddress = subjectName.EmailAddress,
					UnstructuredAddress = subjectName.UnstructuredAddress, UserId = subjectName.UserId,
				}, ToTypePolicy(subjectName.TypeStrategy));
			return null;
		}

		/// <summary>
		/// The subject's attributes by OID, plus the extra attributes given (which replace the subject's).
		/// </summary>
		public static NameValueCollection GetNameValues(NameModel subject, Dictionary<string, List<string>> extra)
		{
			var values = new NameValueCollection();
			void add(string oid, string v) { if (!string.IsNullOrEmpty(v)) values.Add(oid, v); }
			add("2.5.4.6", subject.Country); add("2.5.4.8", subject.StateName); add("2.5.4.7", subject.Locality);
			add("2.5.4.9", subject.StreetAddress); add("2.5.4.17", subject.PostalCode); add("2.5.4.10", subject.Organization);
			foreach (var ou in subject.OrganizationalUnits ?? new List<string> { subject.OrganizationUnit }) add("2.5.4.11", ou);
			add("2.5.4.97", subject.OrganizationIdentifier); add("2.5.4.15", subject.BusinessCategory); add("2.5.4.12", subject.Title);
			add("2.5.4.4", subject.Surname); add("2.5.4.42", subject.GivenName); add("2.5.4.43", subject.Initials);
			add("2.5.4.44", subject.GenerationQualifier); add("2.5.4.46", subject.DNQualifier); add("2.5.4.65", subject.Pseudonym);
			add("2.5.4.5", subject.SerialNumber); add("1.2.840.113549.1.9.1", subject.EmailAddress); add("2.5.4.3", subject.CommonName);
			add("1.3.6.1.4.1.311.60.2.1.3", subject.EVCountry); add("1.3.6.1.4.1.311.60.2.1.2", subject.EVStateName);
			add("1.3.6.1.4.1.311.60.2.1.1", subject.EVLocality);
			foreach (var (oid, list) in extra ?? new Dictionary<string, List<string>>())
			{
				values.Remove(oid);
				foreach (var v in list) add(oid, v);
			}
			return values;
		}

		private static PkiNameModel toPki(NameModel m) => new PkiNameModel {
			CommonName = m.CommonName, Surname = m.Surname, SerialNumber = m.SerialNumber, Country = m.Country,
			Locality = m.Locality, StateName = m.StateName, StreetAddress = m.StreetAddress, Organization = m.Organization,
			OrganizationalUnit = m.OrganizationalUnits ?? (m.OrganizationUnit != null ? new List<string> { m.OrganizationUnit } : new List<string>()),
			OrganizationIdentifier = m.OrganizationIdentifier, Title = m.Title, BusinessCategory = m.BusinessCategory,
			PostalCode = m.PostalCode, GivenName = m.GivenName, Initials = m.Initials, GenerationQualifier = m.GenerationQualifier,
			DNQualifier = m.DNQualifier, Pseudonym = m.Pseudonym, EmailAddress = m.EmailAddress,
		};
	}
}
