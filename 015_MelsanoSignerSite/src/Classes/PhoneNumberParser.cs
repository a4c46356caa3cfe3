/*
 * Validates and parses phone numbers using the libphonenumber port, and formats parsed numbers in
 * international style. Input is first read with Brazil as the default region; all-digit input that
 * fails is retried as an international number with a leading plus.
 */
using System.Linq;
using PhoneNumbers;

namespace Melsano.Signer.Site.Classes;

public static class PhoneNumberParser
{
  public static bool TryParse(string phone, out PhoneNumber parsed)
  {
    parsed = null;
    if (string.IsNullOrWhiteSpace(phone))
    {
      return false;
    }
    // The second attempt runs only when the Brazilian parse fails or yields an invalid number.
    return tryParse(phone, "BR", out parsed) || tryParseWithImplicitPlus(phone, out parsed);
  }

  public static bool IsValid(string phone) => TryParse(phone, out _);

  public static string FormatInternational(PhoneNumber phone) => PhoneNumberUtil.GetInstance().Format(phone, PhoneNumberFormat.INTERNATIONAL);

  private static bool tryParse(string phone, string region, out PhoneNumber parsed)
  {
    parsed = null;
    var util = PhoneNumberUtil.GetInstance();
    try
    {
      var n = util.Parse(phone, region);
      // A number can parse without being valid, so it is rejected here as well.
      if (!util.IsValidNumber(n))
      {
        return false;
      }
      parsed = n;
      return true;
    }
    catch (NumberParseException)
    {
      return false;
    }
  }

  private static bool tryParseWithImplicitPlus(string phone, out PhoneNumber parsed)
  {
    parsed = null;
    // With a null region, the added plus makes the leading digits act as the country code.
    return phone.All(char.IsDigit) && tryParse("+" + phone, null, out parsed);
  }
}
