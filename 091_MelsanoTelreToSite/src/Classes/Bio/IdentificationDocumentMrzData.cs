using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.TelreTo.Site.Classes.Bio;

/// <summary>
/// Best-effort parse of an OCR'd machine-readable zone (TD1 – identity cards): the document number,
/// the names, the birth and expiry date, and check-digit results.
/// </summary>
public class IdentificationDocumentMrzData
{
	/// <summary>
	/// Words inside the name run, in printed order.
	/// </summary>
	public IReadOnlyList<string> LastNames { get; private set; } = Array.Empty<string>();
	public IReadOnlyList<string> FirstNames { get; private set; } = Array.Empty<string>();

	public bool PossibleNameTruncation { get; private set; }

	public IdentificationDocumentMrzFormats Format { get; private set; }

	/// <summary>
	/// The '<' filler is turned into spaces and the result is trimmed.
	/// </summary>
	public string DocumentNumber { get; private set; }
	public string OptionalData1 { get; private set; }
	public DateTimeOffset? DateOfBirth { get; private set; }
	public DateTimeOffset? DateOfExpiration { get; private set; }

	public bool DocumentNumberCheckDigitValid { get; private set; }
	public bool DateOfBirthCheckDigitValid { get; private set; }
	public bool ExpirationCheckDigitValid { get; private set; }
	public bool CompositeCheckDigitValid { get; private set; }

	public bool AllCheckDigitsValid =>
		this.DocumentNumberCheckDigitValid &&
		this.DateOfBirthCheckDigitValid &&
		this.ExpirationCheckDigitValid &&
		this.CompositeCheckDigitValid;

	private const int LineLength = 30;

	// Expiration dates are expected to lie within this many years from now.
	private const int ExpirationMaxYearsInFuture = 20;
	// Birth dates must not lie in the future.
	private const int BirthMaxYearsInFuture = 0;

	/// <summary>
	/// Returns null when any line is blank. Throws for any format other than TD1. Without
	/// referenceDate both dates stay null, but their check digits are still validated.
	/// </summary>
	public static IdentificationDocumentMrzData TryParse(IdentificationDocumentMrzFormats format, string line1, string line2, string line3, DateTimeOffset? referenceDate = null)
	{
		if (format != IdentificationDocumentMrzFormats.TD1)
			throw new NotImplementedException($"MRZ format {format} is not supported; only TD1 is parsed.");
		if (string.IsNullOrWhiteSpace(line1) || string.IsNullOrWhiteSpace(line2) || string.IsNullOrWhiteSpace(line3))
			return null;

		// Normalizing drops every non-MRZ character, which shifts later positions left. It also
		// pads short lines with '<' so positional reads stay in range.
		var l1 = normalizeLine(line1);
		var l2 = normalizeLine(line2);
		var l3 = normalizeLine(line3);

		// TD1 field positions (1-based, 30-character lines):
		//   Line 1: pos 6-14 document number, pos 16-30 optional data
		//   Line 2: pos 1-6 DOB + check 7, pos 9-14 expiration + check 15, pos 30 composite check
		//   Line 3: entire line is the name field: "SURNAME<<GIVEN<NAMES" padded with "<"
		var documentNumber = field(l1, 6, 9);
		var optionalData1 = field(l1, 16, 15);
		var rawDob = field(l2, 1, 6);
		var rawExpiry = field(l2, 9, 6);
		// A line with no "<<" separator puts every word into LastNames, leaving FirstNames empty.
		var (lastNames, firstNames) = parseNameLine(l3);

		var data = new IdentificationDocumentMrzData {
			Format = format,
			DocumentNumber = stripFiller(documentNumber),
			OptionalData1 = stripFiller(optionalData1),
			LastNames = lastNames,
			FirstNames = firstNames,
			DateOfBirth = referenceDate is null ? null : parseTd1Date(rawDob, referenceDate.Value.Year, BirthMaxYearsInFuture),
			DateOfExpiration = referenceDate is null ? null : parseTd1Date(rawExpiry, referenceDate.Value.Year, ExpirationMaxYearsInFuture),
			PossibleNameTruncation = charAt(l3, LineLength) != '<',
			DocumentNumberCheckDigitValid = checkDigitMatches(documentNumber, charAt(l1, 15)),
			DateOfBirthCheckDigitValid = checkDigitMatches(rawDob, charAt(l2, 7)),
			ExpirationCheckDigitValid = checkDigitMatches(rawExpiry, charAt(l2, 15)),
			CompositeCheckDigitValid = checkDigitMatches(
				field(l1, 6, 25) + field(l2, 1, 7) + field(l2, 9, 7) + field(l2, 19, 11),
				charAt(l2, LineLength)
			)
		};

		return data;
	}

	private static (IReadOnlyList<string> LastNames, IReadOnlyList<string> FirstNames) parseNameLine(string line)
	{
		var parts = line.Split(["<<"], 2, StringSplitOptions.None);
		var lastNames = tokens(parts[0]);
		var firstNames = parts.Length > 1 ? tokens(parts[1]) : [];
		return (lastNames, firstNames);
	}

	/// <summary>
	/// Splits an MRZ name run into printed-order components, dropping the '<' filler.
	/// </summary>
	private static IReadOnlyList<string> tokens(string run)
	{
		// Spaces are split as well as '<', since OCR may read filler as blanks.
		return run.Split(['<', ' ']).Where(t => t.Length > 0).ToList();
	}

	/// <summary>
	/// Reads a 1-based inclusive MRZ field, tolerating a truncated read.
	/// </summary>
	private static string field(string line, int start1, int length)
	{
		var idx = start1 - 1;
		// Past the line end this returns an empty run. Its check sum is 0, so it only matches an
		// expected '0'.
		if (idx >= line.Length)
			return "";
		return line.Substring(idx, Math.Min(length, line.Length - idx));
	}

	/// <summary>
	/// The character at a 1-based position, '<' past a truncated line.
	/// </summary>
	private static char charAt(string line, int position1)
	{
		var idx = position1 - 1;
		return idx >= 0 && idx < line.Length ? line[idx] : '<';
	}

	/// <summary>
	/// Removes the '<' filler, turning the padding back into visible spaces.
	/// </summary>
	private static string stripFiller(string field)
	{
		return field.Replace('<', ' ').Trim();
	}

	/// <summary>
	/// Parses a YYMMDD MRZ date, resolving the 2-digit year into the nearest century
	/// such that the date lies at most <paramref name="maxYearsInFuture"/> years after the reference year.
	/// </summary>
	private static DateTimeOffset? parseTd1Date(string yymmdd, int referenceYear, int maxYearsInFuture)
	{
		// Anything but six digits, or an impossible month or day, yields null instead of throwing.
		var raw = yymmdd.Length >= 6 ? yymmdd[..6] : yymmdd;
		if (raw.Length != 6 || !raw.All(char.IsDigit))
			return null;

		// Example: "85" with reference year 2025 and a 0-year limit gives 2085 > 2025, so 1985.
		// Expiry "30" with a 20-year limit stays 2030, since 2030 ≤ 2045.
		var century = resolveCentury(int.Parse(raw[..2]), referenceYear, maxYearsInFuture);
		var month = int.Parse(raw[2..4]);
		var day = int.Parse(raw[4..6]);
		// DaysInMonth uses the resolved year, so 29 February is accepted only in leap years.
		if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(century, month))
			return null;
		return new DateTimeOffset(century, month, day, 0, 0, 0, TimeSpan.Zero);
	}

	/// <summary>
	/// Resolves a 2-digit year into the highest plausible century: the greatest year ending in the
	/// two digits that does not lie more than <paramref name="maxYearsInFuture"/> years after the
	/// reference year.
	/// </summary>
	private static int resolveCentury(int twoDigitYear, int referenceYear, int maxYearsInFuture)
	{
		var year = 2000 + twoDigitYear;
		// Steps back one century at a time until the year is at most referenceYear +
		// maxYearsInFuture.
		while (year > referenceYear + maxYearsInFuture)
			year -= 100;
		return year;
	}

	/// <summary>
	/// Uppercases, keeps only MRZ characters, and pads to the 30-character line width.
	/// </summary>
	private static string normalizeLine(string line)
	{
		var upper = line.Trim().ToUpperInvariant();
		var kept = new string(upper.Where(c => (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '<').ToArray());
		if (kept.Length < IdentificationDocumentMrzData.LineLength)
			return kept.PadRight(IdentificationDocumentMrzData.LineLength, '<');
		// Lines longer than 30 characters are kept whole, so characters past 30 are never read.
		return kept;
	}

	/// <summary>
	/// Validates a field against its ICAO check digit (weights 7,3,1 cycling, '<' = 0, A-Z = 10-35).
	/// </summary>
	private static bool checkDigitMatches(string run, char expected)
	{
		// A non-digit at a check position, such as '<', always counts as a mismatch.
		if (expected < '0' || expected > '9')
			return false;
		var weights = new[] { 7, 3, 1 };
		int sum = 0;
		for (var i = 0; i < run.Length; i++) {
			// Example: "520727" gives 5·7+2·3+0·1+7·7+2·3+7·1 = 103, so check digit 3.
			sum += charValue(run[i]) * weights[i % 3];
		}
		return sum % 10 == (expected - '0');
	}

	private static int charValue(char c)
	{
		if (c >= '0' && c <= '9')
			return c - '0';
		if (c >= 'A' && c <= 'Z')
			return c - 'A' + 10;
		// Any other character, '<' included, weighs 0.
		return 0; // '<'
	}
}
