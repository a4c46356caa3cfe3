/*
 * Parses phone number text into E.164 form using libphonenumber, with all failures reported as
 * FormatException. The number is accepted if it passes the library's standard validation. Failing
 * that, it is accepted as non-standard when it has country code 595 and its national number
 * matches a fixed pattern, or when its E.164 form matches an optional configured bypass regex.
 * When the caller requires a mobile number, only standard numbers are checked against the
 * configured list of mobile number types. Both config-derived values are built lazily on first
 * use.
 */
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Microsoft.Extensions.Options;
using PhoneNumbers;
using System.Text.RegularExpressions;

namespace Melsano.Amplia.Site.Services;


public class PhoneNumberHandler : IPhoneNumberHandler {

    private readonly PhoneNumberUtil phoneNumberUtil = PhoneNumberUtil.GetInstance();
    private const int ParaguayCountryCode = 595;
    /// <summary>
    /// Nine digits: a 9, then a digit from 1 to 9, then seven more digits; for example 981123456
    /// matches.
    /// </summary>
    private readonly Regex paraguayNationalNumberRegex = new Regex(@"^9[1-9][0-9]\d{6}$", RegexOptions.Compiled);

    private readonly IOptions<PhoneNumberConfig> phoneNumberConfig;
    private readonly Lazy<List<PhoneNumberType>> typesConsideredMobile;
    private readonly Lazy<Regex?> validationBypassRegex;


    public PhoneNumberHandler(IOptions<PhoneNumberConfig> phoneNumberConfig) {
        this.phoneNumberConfig = phoneNumberConfig;
        this.typesConsideredMobile = new Lazy<List<PhoneNumberType>>(getTypesConsideredMobile);
        this.validationBypassRegex = new Lazy<Regex?>(getValidationBypassRegex);
    }


    /// <summary>
    /// An empty config value falls back to MOBILE, FIXED_LINE_OR_MOBILE and VOIP.
    /// </summary>
    private List<PhoneNumberType> getTypesConsideredMobile() {
        if (string.IsNullOrEmpty(phoneNumberConfig.Value.TypesConsideredMobile)) {
            return new List<PhoneNumberType> { PhoneNumberType.MOBILE, PhoneNumberType.FIXED_LINE_OR_MOBILE, PhoneNumberType.VOIP };
        }

        return phoneNumberConfig.Value.TypesConsideredMobile.ParseEnumList<PhoneNumberType>();
    }


    // Returns null if not defined by config value
    private Regex? getValidationBypassRegex() {
        if (string.IsNullOrEmpty(phoneNumberConfig.Value.ValidationBypassRegex)) {
            return null;
        }

        // The pattern is matched against the E.164 string, including its leading "+".
        return new Regex(phoneNumberConfig.Value.ValidationBypassRegex, RegexOptions.Compiled);
    }


    public string ParsePhoneNumber(string s, bool requireMobile = false) {
        try {
            if (string.IsNullOrWhiteSpace(s)) {
                throw new FormatException("Invalid phone number: \"" + s + "\" (empty string)");
            }

            s = s.Trim();
            // Parsing with region "ZZ" needs the international form, so a "+" is added when
            // missing: "5511987654321" becomes "+5511987654321".
            if (!s.StartsWith("+")) {
                s = "+" + s;
            }

            PhoneNumber phoneNumber = phoneNumberUtil.Parse(s, "ZZ");
            if (!isValidPhoneNumber(phoneNumber, out var normalized, out bool isNonStandard)) {
                throw new FormatException("Invalid phone number: \"" + s + "\" (bad number)");
            }
            // Non-standard numbers skip the mobile-type check, because they are never classified
            // by type here.
            if (requireMobile && !isNonStandard && !isMobilePhoneNumberType(phoneNumber)) {
                throw new FormatException("Invalid phone number: \"" + s + "\" (not a mobile phone number)");
            }
            // The E.164 string computed in isValidPhoneNumber.
            return normalized;
        }
        catch (Exception ex) when (!(ex is FormatException)) {
            // Library and other errors are wrapped; the filter lets the FormatExceptions thrown
            // above pass through unwrapped.
            throw new FormatException("Invalid phone number: \"" + s + "\" (parsing error)", ex);
        }
    }


    private bool isValidPhoneNumber(PhoneNumber phoneNumber, out string normalized, out bool isNonStandard) {
        // Formatted before validation so that the bypass regex can test it and so that
        // non-standard numbers still return a normalized value.
        normalized = phoneNumberUtil.Format(phoneNumber, PhoneNumberFormat.E164);

        // Standard phone number validation (isValidNumber)
        if (phoneNumberUtil.IsValidNumber(phoneNumber)) {
            isNonStandard = false;
            return true;
        }

        // Cases in which we're willing to accept a non-standard phone number

        // Non-standard handling for Paraguayan numbers
        if (phoneNumber.CountryCode == ParaguayCountryCode && isValidParaguayNationalNumber(phoneNumber.NationalNumber)) {
            isNonStandard = true;
            return true;
        }

        // Non-standard handling for numbers that matched a configured regex
        if (validationBypassRegex.Value != null && validationBypassRegex.Value.IsMatch(normalized)) {
            isNonStandard = true;
            return true;
        }

        isNonStandard = false;
        return false;
    }


    private bool isValidParaguayNationalNumber(ulong nationalNumber) {
        // The national number is a ulong, so leading zeros are dropped before matching; the
        // pattern requires a leading 9 in any case.
        return paraguayNationalNumberRegex.IsMatch(nationalNumber.ToString());
    }


    private bool isMobilePhoneNumberType(PhoneNumber phoneNumber) {
        // The type comes from libphonenumber's metadata and is compared against the configured
        // list.
        return typesConsideredMobile.Value.Contains(phoneNumberUtil.GetNumberType(phoneNumber));
    }

}
