/*
 * Groups stateless helpers for the site: hashing and hex digests, QR code images, URL and text
 * formatting, validation and masking of Brazilian CPF and CNPJ identifiers and email addresses,
 * data-protected callback arguments, enum and date-format parsing, proxy setup and PDF page
 * checks. The only shared state is CombProvider, which must be assigned before NewId is used. The
 * CPF and CNPJ code routes each public entry point through private helpers that check the shape
 * with a regex, then run a common modulo-11 check-digit routine. The masking methods likewise
 * share CpfRegex, CnpjRegex and maskRight, which keeps a left prefix and replaces the rest with
 * bullets.
 */
using Melsano.Pki;
using Melsano.Pki.Pdf;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using HeyRed.Mime;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes;

public static class Util
{
    #region dependency injected providers

    /// <summary>
    /// Set from outside this class; until it is assigned, NewId fails with a
    /// NullReferenceException.
    /// </summary>
    public static ICombProvider CombProvider { get; set; }

    #endregion

    #region hashing

    public static Guid NewId()
    {
        // The provider comes from the RT.Comb library, which builds GUIDs that carry a timestamp,
        // so consecutive ids sort roughly by creation time.
        return CombProvider.Create();
    }

    public static string ComputeThumbprint(byte[] data)
    {
        // Hashes with the algorithm held in Constants.ThumbprintAlgorithm and renders the bytes as
        // a hex string through EngineUtil.
        return EngineUtil.ConvertToHexString(Constants.ThumbprintAlgorithm.ComputeHash(data));
    }

    public static string GetThumbprintSha1(PKCertificate c)
    {
        // The certificate already exposes the hash bytes, so nothing is computed here; only hex
        // encoding is applied.
        var thumbprintBytes = c.ThumbprintSHA1;
        return EngineUtil.ConvertToHexString(thumbprintBytes);
    }
    
    public static string GetThumbprintSha256(PKCertificate c)
    {
        var thumbprintBytes = c.ThumbprintSHA256;
        return EngineUtil.ConvertToHexString(thumbprintBytes);
    }
    
    public static HashAlgorithm CreateDocumentHasher()
    {
        // Each hasher factory below builds a new HashAlgorithm on every call, picked by the name
        // kept in Constants, so callers never share hashing state.
        return EngineUtil.CreateHashAlgorithm(Constants.DocumentDigestAlgorithm.Name);
    }

    public static HashAlgorithm CreateBioSessionDataBlobHasher()
    {
        return EngineUtil.CreateHashAlgorithm(Constants.BioSessionDataBlobHashAlgorithm.Name);
    }

    public static HashAlgorithm CreateFaceTecHashser()
    {
        return EngineUtil.CreateHashAlgorithm(Constants.FaceTecHashAlgorithm.Name);
    }

    public static HashAlgorithm CreateFortFaceHasher()
    {
        return EngineUtil.CreateHashAlgorithm(Constants.FortFaceHashAlgorithm);
    }

    public static HashAlgorithm CreateSha256Hasher()
    {
        return EngineUtil.CreateHashAlgorithm(HashAlgorithmName.SHA256);
    }

    public static string ComputeSha256Digest(byte[] content)
    {
        // The digest helpers below all hash the whole array in one pass with a fresh hasher and
        // return the hex form.
        return EngineUtil.ConvertToHexString(CreateSha256Hasher().ComputeHash(content));
    }

    public static string ComputeDocumentDigest(byte[] content)
    {
        return EngineUtil.ConvertToHexString(CreateDocumentHasher().ComputeHash(content));
    }

    public static string ComputeBioSessionDataBlobHash(byte[] content)
    {
        return EngineUtil.ConvertToHexString(CreateBioSessionDataBlobHasher().ComputeHash(content));
    }

    public static async Task<string> ComputeDocumentDigestAsync(Stream stream)
    {
        // Reads the stream from its current position to the end, so callers that wrote into the
        // stream beforehand must rewind it first.
        var bytes = await CreateDocumentHasher().ComputeHashAsync(stream);
        return EngineUtil.ConvertToHexString(bytes);
    }

    #endregion

    #region misc. string manipulation

    public static byte[] GenerateQRCode(this string data, QRCoder.QRCodeGenerator.ECCLevel eccLevel = QRCoder.QRCodeGenerator.ECCLevel.L, bool drawQuietZones = true)
    {
        using (var gen = new QRCoder.QRCodeGenerator())
        {
            using (var codeData = gen.CreateQrCode(data, eccLevel))
            {
                using (var code = new QRCoder.PngByteQRCode(codeData))
                {
                    // Renders the code as PNG bytes at 10 pixels per module; with the default
                    // arguments it uses the lowest error-correction level and keeps the quiet zone
                    // border.
                    return code.GetGraphic(10, drawQuietZones);
                }
            }
        }
    }

    public static string Coalesce(params string[] strings)
    {
        foreach (var s in strings)
        {
            // Whitespace-only strings count as values here; only null and empty ones are skipped.
            // If every argument is null or empty, the result is null.
            if (!string.IsNullOrEmpty(s))
            {
                return s;
            }
        }
        return null;
    }

    public static DigestAlgorithmAndValue Parse(DigestAlgorithmAndValueModel model)
    {
        if (model == null) {
            return null;
        }

        // Throws ApiException for algorithms outside the five handled by the enum overload below.
        var algo = Parse(model.Algorithm);
        byte[] value = null;
        // Raw bytes win over the hex form when both are present; when neither is given the value
        // stays null and the algorithm alone is wrapped.
        if (model.Value?.Length > 0) {
            value = model.Value;
        }
        else if (!string.IsNullOrEmpty(model.HexValue)) {
            value = PkiUtil.DecodeHexString(model.HexValue);
        }
        return new DigestAlgorithmAndValue(algo, value);
    }

    public static DigestAlgorithm Parse(DigestAlgorithms model)
    {
        switch (model)
        {
            case DigestAlgorithms.MD5:
                return DigestAlgorithm.MD5;
            case DigestAlgorithms.SHA1:
                return DigestAlgorithm.SHA1;
            case DigestAlgorithms.SHA256:
                return DigestAlgorithm.SHA256;
            case DigestAlgorithms.SHA384:
                return DigestAlgorithm.SHA384;
            case DigestAlgorithms.SHA512:
                return DigestAlgorithm.SHA512;
            default:
                // Any enum value not listed, including undefined numeric values, is reported to
                // the API caller as a bad digest algorithm.
                throw new ApiException(ErrorCodesV2.BadDigestAlgorithm, $"Unsupported digest algorithm: {model}");
        }
    }
    
    #endregion

    #region URL-related helpers
    public static string AddUrlArgument(string url, string paramName, string paramValue)
    {
        // Picks "&" when the URL already has a query string and "?" otherwise, so "/a" gives
        // "/a?x=1" and "/a?x=1" gives "/a?x=1&y=2". Name and value are inserted as passed, without
        // encoding.
        return $"{url}{(url.Contains("?") ? "&" : "?")}{paramName}={paramValue}";
    }
    #endregion
    
    #region conversion-related methods

    public static string ParseDocumentKey(string givenKey)
    {
        // remove punctuation and case
        return EngineUtil.RemovePunctuation((givenKey ?? throw new ArgumentNullException(nameof(givenKey))).Trim()).ToUpper();
    }

    private const string CommonNameMarker = "CN=";
    public static string GetCommonName(string dn)
    {
        // Uses the first "CN=" occurrence and reads up to the next comma, or to the end when none
        // follows; "CN=Test Signer, O=Example" yields "Test Signer". A name without the marker
        // gives an empty string, not null.
        var i1 = dn.IndexOf(CommonNameMarker);
        if (i1 < 0)
        {
            return string.Empty;
        }
        var start = i1 + CommonNameMarker.Length;
        var i2 = dn.IndexOf(",", start);
        if (i2 < 0)
        {
            return dn.Substring(start);    
        }
        return dn[start..i2];
    }

    public static bool TryGetMimeMapping(string name, out string type)
    {
        // The lookup is by the extension in the given name.
        type = MimeTypesMap.GetMimeType(name);
        // MimeTypesMap returns this generic type for unknown extensions, so it is treated as "no
        // mapping" rather than a real match.
        if (type == "application/octet-stream")
        {
            type = null;
            return false;
        }

        return true;
    }

    public static string FormatCep(string cep)
    {
        // Inserts a hyphen after the first five of eight word characters, so "12345678" becomes
        // "12345-678". Every such run in the input is rewritten, and shorter inputs come back
        // unchanged.
        return Regex.Replace(cep, @"(\w{5})(\w{3})", "$1-$2");
    }
    
    public static string FormatPhoneNumber(string phone)
    {
        try
        {
            var phoneUtil = PhoneNumbers.PhoneNumberUtil.GetInstance();
            // No default region is passed, so the number must carry its own country code to parse.
            // Any exception from parsing or formatting falls through to the catch, which returns
            // the input unchanged.
            var number = phoneUtil.Parse(phone, null);
            return phoneUtil.Format(number, PhoneNumbers.PhoneNumberFormat.NATIONAL);
        }
        catch
        {
            return phone;
        }
    }

    public static string FormatCns(string cns)
    {
        // Only whole numbers below one million are reformatted; "1234" is padded to "001234" and
        // returned as "00.123-4". Anything that doesn't parse as an int is returned as given.
        if (int.TryParse(cns, out var cnsInt) && cnsInt < 1000000)
        {
            var cnsStr = cnsInt.ToString("D6");
            return $"{cnsStr.Substring(0, 2)}.{cnsStr.Substring(2, 3)}-{cnsStr[5]}";
        }
        return cns;
    }

    public static string GetSignatureSessionUrlPath(string langCode, Subscription sub, string token)
    {
        // A null theme becomes an empty "thm" value; the token and language code are inserted
        // without encoding.
        return $"/{langCode}/sign?sub={sub.Id}&thm={sub.Theme ?? ""}&sav={sub.AssetsVersion}&tk={token}";
    }

    public static bool IsValidCpfExact(this string cpf, bool withPunctuation = false)
    {
        // Exact means the input must already be in one layout: 11 bare digits, or "000.000.000-00"
        // when withPunctuation is true. No trimming or padding happens here.
        return withPunctuation ? isValidCpfWithPunctuation(cpf) : isValidCpfWithoutPunctuation(cpf);
    }
    
    public static bool IsValidCpfIgnoringPunctuation(string cpf, out string onlyDigitsCpf, bool fillZeroes = false)
    {
        // Trims and drops punctuation first and returns the normalized digits through the out
        // parameter even when the check fails, so callers can store the cleaned form. A null input
        // stays null and fails validation.
        onlyDigitsCpf = cpf != null ? EngineUtil.RemovePunctuation(cpf.Trim()) : null;
        if (fillZeroes) {
            // Pads on the left to 11 digits, so a number that lost its leading zeros, such as a
            // 10-digit value stored as an integer, can still validate.
            onlyDigitsCpf = fillZeroesBefore(onlyDigitsCpf, 11);
        }
        return isValidCpfWithoutPunctuation(onlyDigitsCpf);
    }
    
    private static string fillZeroesBefore(string value, int totalLength)
    {
        // Null and already long values pass through; overlong values then fail the length checks
        // in the callers.
        if (value == null || value.Length >= totalLength) {
            return value;
        }
        return value.PadLeft(totalLength, '0');
    }
    
    private static bool isValidCpfWithoutPunctuation(string cpf)
    {
        // The length test also rejects null, because a null-conditional length is never equal to
        // 11.
        if (cpf?.Length != 11 || !Regex.IsMatch(cpf, CpfRegex)) {
            return false;
        }

        return isValidCpfDigits(cpf);
    }
    
    private static bool isValidCpfWithPunctuation(string cpf)
    {
        if (cpf?.Length != 14 || !Regex.IsMatch(cpf, @"^\d{3}\.\d{3}\.\d{3}-\d{2}$")) {
            return false;
        }

        // The regex has already fixed the layout, so removing punctuation leaves exactly the 11
        // digits needed by isValidCpfDigits.
        return isValidCpfDigits(EngineUtil.RemovePunctuation(cpf));
    }
    
    private static bool isValidCpfDigits(string cpf)
    {
        // Safe to parse each character because both callers have matched the digit-only shape.
        var digits = cpf.Select(c => int.Parse(c.ToString())).ToList();

        // ReSharper disable SuggestVarOrType_Elsewhere
        // ReSharper disable SuggestVarOrType_SimpleTypes
        
        int sum;
        int firstValidatorDigit;
        int secondValidatorDigit;
        
        // First check digit: the nine base digits are weighted 10 down to 2. For 111.444.777-35
        // the sum is 162, 162 mod 11 is 8 and 11 - 8 gives 3, which matches the tenth digit.
        sum = Enumerable.Range(0, 9).Select(i => digits[i] * (10 - i)).Sum();
        firstValidatorDigit = 11 - (sum % 11);
        // A remainder of 0 or 1 would give 11 or 10, which are not single digits, so both become
        // 0.
        if (firstValidatorDigit >= 10) {
            firstValidatorDigit = 0;
        }
        if (digits[9] != firstValidatorDigit) {
            return false;
        }

        // Second check digit: the first ten digits, including the first check digit, are weighted
        // 11 down to 2. For 111.444.777-35 the sum is 204, 204 mod 11 is 6, and 11 - 6 gives 5,
        // matching the last digit.
        sum = Enumerable.Range(0, 10).Select(i => digits[i] * (11 - i)).Sum();
        secondValidatorDigit = 11 - (sum % 11);
        if (secondValidatorDigit >= 10) {
            secondValidatorDigit = 0;
        }
        if (digits[10] != secondValidatorDigit)
        {
            return false;
        }

        // ReSharper enable SuggestVarOrType_Elsewhere
        // ReSharper enable SuggestVarOrType_SimpleTypes

        return true;
    }
    
    
    public static bool IsValidCnpjExact(string cnpj, bool withPunctuation = false)
    {
        // Same layout rule as IsValidCpfExact: either 14 bare characters or "AA.AAA.AAA/AAAA-00"
        // with the separators in place, where letters must already be uppercase.
        return withPunctuation ? isValidCnpjWithPunctuation(cnpj) : isValidCnpjWithoutPunctuation(cnpj);
    }
    
    public static bool IsValidCnpjIgnoringCaseAndPunctuation(string cnpj, out string normalizedCnpj, bool fillZeroes = false)
    {
        // Uppercasing lets lowercase alphanumeric CNPJs validate. The normalized value is returned
        // even when validation fails, and padding to 14 characters is applied only when requested.
        normalizedCnpj = cnpj != null ? EngineUtil.RemovePunctuation(cnpj.Trim())?.ToUpperInvariant() : null;
        if (fillZeroes) {
            normalizedCnpj = fillZeroesBefore(normalizedCnpj, 14);
        }
        return isValidCnpjWithoutPunctuation(normalizedCnpj);
    }
    
    private static bool isValidCnpjWithoutPunctuation(string cnpj)
    {
        // Letters are allowed in all 14 positions here; the check-digit routine later rejects a
        // letter in the last two, since its value can never equal a computed digit from 0 to 9.
        if (cnpj?.Length != 14 || !Regex.IsMatch(cnpj, @"^[A-Z0-9]{14}$")) {
            return false;
        }

        return isValidCnpjDigits(cnpj);
    }
    
    private static bool isValidCnpjWithPunctuation(string cnpj)
    {
        // Unlike the bare form, this pattern demands that the two check characters be digits.
        if (cnpj?.Length != 18 || !Regex.IsMatch(cnpj, @"^[A-Z0-9]{2}\.[A-Z0-9]{3}\.[A-Z0-9]{3}/[A-Z0-9]{4}-\d{2}$")) {
            return false;
        }

        return isValidCnpjDigits(EngineUtil.RemovePunctuation(cnpj));
    }

    private static bool isValidCnpjDigits(string cnpj)
    {
        // Letters count as their ASCII code minus 48, so 'A' = 17 through 'Z' = 42, and digits
        // keep their values. This lets alphanumeric CNPJs share the same modulo-11 rule as numeric
        // ones.
        var values = new List<int>();
        foreach (var c in cnpj) {
            if (c >= '0' && c <= '9') {
                values.Add(c - '0');
            }
            else if (c >= 'A' && c <= 'Z') {
                values.Add(c - '0');
            }
            else {
                // Unreachable through the public entry points, whose regexes already limit the
                // characters, but it keeps the routine from indexing into a short list if called
                // with other input.
                return false;
            }
        }
        // Standard CNPJ weights: the first check digit weighs the 12 base characters, the second
        // weighs those plus the first check digit.
        var weights1 = new[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
        var weights2 = new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

        // ReSharper disable SuggestVarOrType_Elsewhere
        // ReSharper disable SuggestVarOrType_SimpleTypes
        
        int sum;
        int firstValidatorDigit;
        int secondValidatorDigit;
        
        // For 11.222.333/0001-81 the first sum is 102, 102 mod 11 is 3, and 11 - 3 gives 8,
        // matching position 12.
        sum = Enumerable.Range(0, 12).Select(i => values[i] * weights1[i]).Sum();
        firstValidatorDigit = 11 - (sum % 11);
        if (firstValidatorDigit >= 10) {
            firstValidatorDigit = 0;
        }
        if (values[12] != firstValidatorDigit) {
            return false;
        }

        // Continuing that example, the second sum is 120, 120 mod 11 is 10, and 11 - 10 gives 1,
        // matching the final digit.
        sum = Enumerable.Range(0, 13).Select(i => values[i] * weights2[i]).Sum();
        secondValidatorDigit = 11 - (sum % 11);
        if (secondValidatorDigit >= 10) {
            secondValidatorDigit = 0;
        }
        if (values[13] != secondValidatorDigit)
        {
            return false;
        }

        // ReSharper enable SuggestVarOrType_Elsewhere
        // ReSharper enable SuggestVarOrType_SimpleTypes

        return true;
    }

    public static bool IsValidEmail(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return false;
        }

        try
        {
            // MailAddress also accepts forms with a display name, such as "Name <box@host>";
            // comparing the parsed Address with the input rejects those, so only a bare address
            // passes. Parse errors are caught and reported as false.
            var addr = new MailAddress(email);
            return addr.Address == email;
        }
        catch
        {
            return false;
        }
    }

    public static bool TryGetStandardSecurityContextArbitrator(Guid id, out StandardTrustedArbitrators arbitrator)
    {
        // Checks the known security-context ids one by one; an id that matches none leaves the
        // default enum value in the out parameter and returns false.
        if (id == StandardSecurityContexts.PkiBrazil)
        {
            arbitrator = StandardTrustedArbitrators.PkiBrazil;
            return true;
        }

        if (id == StandardSecurityContexts.PkiBrazilExtended)
        {
            arbitrator = StandardTrustedArbitrators.PkiBrazilExtended;
            return true;
        }

        if (id == StandardSecurityContexts.GovBR)
        {
            arbitrator = StandardTrustedArbitrators.GovBR;
            return true;
        }

        if (id == StandardSecurityContexts.PkiItaly)
        {
            arbitrator = StandardTrustedArbitrators.PkiItaly;
            return true;
        }

        if (id == StandardSecurityContexts.WindowsServer)
        {
            arbitrator = StandardTrustedArbitrators.WindowsServer;
            return true;
        }

        if (id == StandardSecurityContexts.MelsanoTest)
        {
            arbitrator = StandardTrustedArbitrators.MelsanoTest;
            return true;
        }

        if (id == StandardSecurityContexts.PkiBrazilWithFendaVan)
        {
            arbitrator = StandardTrustedArbitrators.PkiBrazilWithFendaVan;
            return true;
        }

        if (id == StandardSecurityContexts.PkiBrazilWithGovBrAndFendaVan)
        {
            arbitrator = StandardTrustedArbitrators.PkiBrazilWithGovBrAndFendaVan;
            return true;
        }

        arbitrator = default;
        return false;
    }
    
    public static StandardTrustedArbitrators GetStandardSecurityContextArbitrator(Guid id)
    {
        // A non-standard id is a caller error and gets InvalidOperationException; a standard id
        // with no mapping above falls to the generic exception below.
        if (!StandardSecurityContexts.IsStandard(id))
        {
            throw new InvalidOperationException($"Security context {id} is not standard");
        }
        
        if (!TryGetStandardSecurityContextArbitrator(id, out var arbitrator))
        {
            throw new Exception($"Failed to map security context {id} to a standard trust arbitrator");
        }

        return arbitrator;
    }

    public static Color GetColor(string htmlColor)
    {
        // if the given color string is null or empty, throw exception
        if (string.IsNullOrEmpty(htmlColor))
        {
            throw new ArgumentException("The htmlColor cannot be null nor empty", nameof(htmlColor));
        }

        try
        {
            // FromHtml accepts "#RRGGBB" and named colors such as "Red".
            return ColorTranslator.FromHtml(htmlColor);
        }
        catch when (!htmlColor.StartsWith("#"))
        {
            try
            {
                // the color may have been given in the format "RRGGBB"; is must be transformed to "#RRGGBB"
                return ColorTranslator.FromHtml("#" + htmlColor);
            }
            catch
            {
            }

            // Rethrows the exception from the first attempt, not the one from the retry, so the
            // error message refers to the text as the caller gave it.
            throw;
        }
    }

    public static string MaskText(
        string text,
        bool maskIdentifiers,
        bool maskEmailAddresses)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        if (maskIdentifiers)
        {
            // CNPJs are masked before CPFs. The word boundaries keep an 11-digit run inside a
            // longer token from being treated as a CPF. This pattern is case-sensitive, so only
            // uppercase alphanumeric CNPJs match.
            text = Regex.Replace(text, @"\b[A-Z0-9]{12}\d{2}\b", m => maskCheckedCnpj(m.Value));
            text = Regex.Replace(text, @"\b\d{11}\b", m => maskCheckedCpf(m.Value));
        }

        if (maskEmailAddresses)
        {
            // Matched addresses are masked part by part through MaskEmailAddress, which keeps a
            // short prefix of both the local part and the domain.
            text = Regex.Replace(text, @"[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,4}", m => MaskEmailAddress(m.Value), RegexOptions.IgnoreCase);
        }
        
        return text;
    }

    public static string MaskSubjectIdentifier(string identifier)
    {
        if (string.IsNullOrEmpty(identifier)) {
            return identifier;
        }
        // An 11-digit identifier is masked in CPF style; anything else keeps its first half via
        // MaskProperty.
        if (Regex.IsMatch(identifier, CpfRegex)) {
            return maskCheckedCpf(identifier);
        }
        return MaskProperty(identifier);
    }
    
    public static string MaskCpf(string cpf, bool formatted = false)
    {
        // Input that is not 11 bare digits is masked generically instead, so a punctuated CPF
        // keeps its first half rather than the middle digits.
        if (string.IsNullOrEmpty(cpf) || !Regex.IsMatch(cpf, CpfRegex)) {
            return MaskProperty(cpf);
        }
        return maskCheckedCpf(cpf, formatted);
    }

    /// <summary>
    /// Twelve uppercase alphanumeric characters followed by two numeric check digits, anchored at
    /// both ends.
    /// </summary>
    const string CnpjRegex = "^[0-9A-Z]{12}\\d{2}$";
    const string CpfRegex = "^\\d{11}$";
    private static string maskCheckedCpf(string cpf, bool formatted = false)
    {
        if (!formatted) {
            // Callers pass only strings already matched against CpfRegex, so the fixed offsets are
            // in range. "12345678901" becomes "•••456789••", or "•••.456.789-••" when formatted is
            // true.
            return "•••" + cpf.Substring(3, 6) + "••";
        }
        return $"•••.{cpf.Substring(3, 3)}.{cpf.Substring(6, 3)}-••";
    }

    public static string MaskOrganizationIdentifier(string identifier)
    {
        if (string.IsNullOrEmpty(identifier)) {
            return identifier;
        }
        if (Regex.IsMatch(identifier, CnpjRegex)) {
            return maskCheckedCnpj(identifier);
        }
        return MaskProperty(identifier);
    }

    public static string MaskCnpj(string cnpj)
    {
        if (string.IsNullOrEmpty(cnpj) || !Regex.IsMatch(cnpj, CnpjRegex)) {
            return MaskProperty(cnpj);
        }
        return maskCheckedCnpj(cnpj);
    }
    
    private static string maskCheckedCnpj(string cnpj)
    {
        // Keeps the nine middle characters: "12345678000195" becomes "•••456780001••". Callers
        // guarantee the 14-character shape.
        return "•••" + cnpj.Substring(3, 9) + "••";
    }

    public static string MaskEmailAddress(string emailAddress)
    {
        // A null address has no "@", goes to MaskProperty and comes back as null.
        var indexOfAtSign = (emailAddress ?? "").IndexOf('@');
        if (indexOfAtSign < 0) {
            return MaskProperty(emailAddress);
        }
        
        // Only the first "@" splits the address; any later "@" stays in the domain part and is
        // masked with it.
        var prefix = getTermHint(emailAddress[..indexOfAtSign]);
        var domain = getTermHint(emailAddress[(indexOfAtSign + 1)..]);

        return prefix + "@" + domain;
    }
    
    private static string getTermHint(string term)
    {
        // Parts of six or more characters keep three, four or five keep two, exactly three keep
        // one, and shorter parts are fully masked, so a five-character part such as "abcde"
        // becomes "ab•••".
        if (term.Length >= 6) {
            return maskRight(term, 3);
        }
        if (term.Length >= 4) {
            return maskRight(term, 2);
        }
        if (term.Length >= 3) {
            return maskRight(term, 1);
        }
        return new string('•', term.Length);
    }

    public static string MaskProperty(string data)
    {
        if (string.IsNullOrEmpty(data)) {
            return data;
        }
        // Keeps the first half, rounded down: a 7-character value becomes three visible characters
        // followed by four bullets, and a single character is fully masked.
        return maskRight(data, unmaskedCharacters: data.Length / 2);
    }

    private static string maskRight(string s, int unmaskedCharacters)
    {
        // Callers keep unmaskedCharacters between zero and the length of s, so Substring stays in
        // range.
        return s.Substring(0, unmaskedCharacters) + new string('•', s.Length - unmaskedCharacters);
    }

    public static FileReferenceModel ToFileReferenceModel(this Api.File.FileModel legacyModel, Action<FileReferenceModel> modelFiller = null)
    {
        var model = new FileReferenceModel()
        {
            MimeType = legacyModel.MimeType,
            Content = legacyModel.Content,
            BlobToken = legacyModel.BlobToken,
            Url = legacyModel.Url
        };

        // Runs after the four copied fields are set, so the callback can add further fields or
        // replace copied values.
        modelFiller?.Invoke(model);
        
        return model;
    }

    #endregion

    #region Protected callback arguments

    public static string ProtectCallbackArgument(string callbackArgument, IDataProtectionProvider dataProtectionProvider)
    {
        if (string.IsNullOrEmpty(callbackArgument)) {
            return null;
        }

        // Both methods build the protector through the same factory, so a value protected here can
        // be unprotected by UnprotectCallbackArgument under the same data-protection keys.
        var protector = DataProtectionProviderExtensions.CreateCallbackArgumentProtector(dataProtectionProvider);
        string result;
        {
            result = protector.Protect(callbackArgument);
        }
        // Protection output is longer than its input, so the size check applies to the protected
        // text, capped at 2048 characters.
        if (result.Length > 2048)
        {
            throw new ArgumentException($"The given {nameof(callbackArgument)} is too large (protection yielded {result.Length} characters, max is {2048})", nameof(callbackArgument));
        }
        return result;
    }
    
    public static string UnprotectCallbackArgument(string protectedCallbackArgument, IDataProtectionProvider dataProtectionProvider)
    {
        if (string.IsNullOrEmpty(protectedCallbackArgument)) {
            return null;
        }

        var protector = DataProtectionProviderExtensions.CreateCallbackArgumentProtector(dataProtectionProvider);
        // ASP.NET Core data protection throws a CryptographicException when the payload was
        // altered or was protected under other keys or purposes.
        return protector.Unprotect(protectedCallbackArgument);
    }

    #endregion
    
    #region error handling

    public static string GetExceptionChain(Exception ex)
    {
        var sb = new StringBuilder();
        // Walks from the outer exception inward, writing one "Type: message" entry per level and
        // putting each inner entry on a new line after " ---> ".
        for (; ex != null; ex = ex.InnerException)
        {
            if (sb.Length > 0)
            {
                sb.AppendLine();
                sb.Append(" ---> ");
            }
            sb.Append($"{ex.GetType().FullName}: {ex.Message}");
        }
        return sb.ToString();
    }

    #endregion

    #region Hash algorithms

    public static HashAlgorithmName GetHashAlgorithmNameByLength(int byteLength)
    {
        switch (byteLength)
        {
            // Identifies the algorithm purely by digest size: 20 bytes is SHA-1, 32 SHA-256, 48
            // SHA-384 and 64 SHA-512. Other sizes, such as the 16 bytes of MD5, throw.
            case 20:
                return HashAlgorithmName.SHA1;
            case 32:
                return HashAlgorithmName.SHA256;
            case 48:
                return HashAlgorithmName.SHA384;
            case 64:
                return HashAlgorithmName.SHA512;
            default:
                throw new NotSupportedException($"Unsupported hash length: {byteLength}");
        }
    }
    
    public static HashAlgorithm GetHashAlgorithmByLength(int byteLength)
    {
        var algoName = GetHashAlgorithmNameByLength(byteLength);
        return EngineUtil.CreateHashAlgorithm(algoName.Name);
    }

    #endregion

    #region Windows Proxy versus SPA ProxyConfig

    public static WebProxy GetWebProxy(Configuration.ProxyConfig config)
    {
        // With no address configured, no proxy object is built and null is returned.
        if (string.IsNullOrEmpty(config.Address))
        {
            return null;
        }

        // Credentials are set only when both user name and password are present. A malformed
        // address makes the Uri constructor throw.
        return new WebProxy
        {
            Address = new Uri(config.Address),
            BypassProxyOnLocal = config.BypassOnLocal,
            UseDefaultCredentials = config.UseDefaultCredentials,
            Credentials = !string.IsNullOrEmpty(config.Username) && !string.IsNullOrEmpty(config.Password)
                ? new NetworkCredential(config.Username, config.Password)
                : null
        };
    }
    #endregion
    
    public static List<TEnum> ParseEnumListOrAll<TEnum>(string list) where TEnum : struct
    {
        if (string.IsNullOrEmpty(list)) {
            // An empty or null list means every defined value of the enum.
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToList();
        }

        return ParseEnumList<TEnum>(list);
    }
    
    public static List<TEnum> ParseEnumListOrNone<TEnum>(string list) where TEnum : struct
    {
        if (string.IsNullOrEmpty(list)) {
            // An empty or null list means no values at all, the opposite of ParseEnumListOrAll.
            return [];
        }

        return ParseEnumList<TEnum>(list);
    }
    
    public static List<TEnum> ParseEnumList<TEnum>(string list) where TEnum : struct
    {
        // Splits on commas, drops blank entries and parses names case-insensitively, so "a, ,B"
        // yields two values. An unknown name throws ArgumentException, and passing a struct that
        // is not an enum fails at run time.
        return (list ?? throw new ArgumentNullException(nameof(list))).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Select(f => Enum.Parse<TEnum>(f.Trim(), ignoreCase: true)).ToList();
    }
    
    #region Date/Time formatting

    public static string ToNetFormat(this DateTimeFormats e)
    {
        switch (e)
        {
            case DateTimeFormats.FullDateTimeLong:
                // Each case maps to a standard .NET date and time format specifier; ParseNetFormat
                // below holds the reverse table, so each mapped value round-trips.
                return "F";
            case DateTimeFormats.FullDateTimeShort:
                return "g";
            case DateTimeFormats.FullJustDateTimeLong:
                return "f";
            case DateTimeFormats.FullJustDateTimeShort:
                return "G";
            case DateTimeFormats.Iso8601:
                // Iso8601 maps to an empty format string, and ParseNetFormat maps "" back to
                // Iso8601.
                return "";
            default:
                throw new NotSupportedException($"Unsupported date time format: {e}");
        }
    }

    public static DateTimeFormats ParseNetFormat(string format)
    {
        switch (format)
        {
            case "F":
                return DateTimeFormats.FullDateTimeLong;
            case "g":
                return DateTimeFormats.FullDateTimeShort;
            case "f":
                return DateTimeFormats.FullJustDateTimeLong;
            case "G":
                return DateTimeFormats.FullJustDateTimeShort;
            case "":
                return DateTimeFormats.Iso8601;
            default:
                throw new Exception("Unrecognized date time format: '" + format + "'");
        }
    }

    #endregion
    
    #region Sensitive data

    public static string GetSensitiveData(string data, IOptions<GeneralConfig> generalConfig)
    {
        // Unless the configuration flag is on, the data is replaced by a fixed placeholder, so the
        // value never reaches the log.
        if (!generalConfig.Value.EnableSensitiveDataLogging) {
            return "[REDACTED]";
        }
        return data;
    }

    #endregion
    
    public static string GetExecutionLocation(IConfiguration config)
    {
        try
        {
            // Falls back to the machine name when the instance id setting is missing, and appends
            // the slot name when one is set, giving for example "abc (slot staging)".
            var instanceId = config["WEBSITE_INSTANCE_ID"];
            if (string.IsNullOrEmpty(instanceId)) {
                instanceId = Environment.MachineName;
            }
                
            var slotName = config["WEBSITE_SLOT_NAME"];
            if (!string.IsNullOrEmpty(slotName)) {
                instanceId += " (slot " + slotName + ")";
            }

            return instanceId;
        }
        catch (Exception ex)
        {
            // Any failure reading configuration is written to standard error, and the machine name
            // is still returned so callers always get a value.
            ConsoleLogError(ex);
            return Environment.MachineName;
        }
    }

    public static void ConsoleLogError(Exception ex, string details = null)
    {
        Console.Error.Write("[WARNING] ");
        // Writes straight to standard error, so it needs no logging services. The default text is
        // used when no details are passed.
        Console.Error.WriteLine(details ?? "An unexpected error occurred before app intialization: ");
        Console.Error.WriteLine(ex);
    }

    public static void ValidateMarksPages(this List<Api.PadesSignature.PdfMarkModel> marks, PdfContext context)
    {
        marks.ForEach(m =>
        {
            // Only marks whose page number exceeds the page count reach the check, which then
            // throws ApiException. Marks with no page number are skipped, and zero or negative
            // numbers are not checked here.
            if (m.PageOptionNumber != null && m.PageOptionNumber > context.PagesCount) {
                ValidatePageNumber(m.PageOptionNumber.Value, context.PagesCount, "mark");
            }
        });
    }
    
    public static void ValidatePageNumber(this int pageNumber, int totalPages, string context = null)
    {
        if (pageNumber > totalPages)
        {
            // With a context word the message names what was requested, for example "Requested
            // mark on page 5 but PDF only has 3 pages."
            if (!string.IsNullOrEmpty(context)) {
                throw new ApiException(ErrorCodesV2.BadPdf, $"Requested {context} on page {pageNumber} but PDF only has {totalPages} pages.");
            }
            throw new ApiException(ErrorCodesV2.BadPdf, $"The specified page number ({pageNumber}) is greater than the number of pages in the document ({totalPages}).");
        }
    }

    public static DateTimeOffset Min(DateTimeOffset a, DateTimeOffset b)
    {
        // On equal instants, even with different offsets, the first argument is returned; Max
        // below does the same.
        return (a <= b) ? a : b;
    }

    public static DateTimeOffset Max(DateTimeOffset a, DateTimeOffset b)
    {
        return (a >= b) ? a : b;
    }
    
    public static JsonSerializerSettings GetSystemSerializerSettings()
    {
        // Returns a new settings object on each call, so callers may change it freely. Enums are
        // written by name, and property names are converted to camelCase.
        return new JsonSerializerSettings
        {
            Converters = new List<JsonConverter>
            {
                new StringEnumConverter()
            },
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            },
        };
    }
}
