/*
 * Describes a password rule: minimum length, an optional maximum length, and minimum counts of
 * uppercase, lowercase, numeric and special characters.
 */
namespace Melsano.Psc.Api.ManagedCertificates
{
    public class PasswordPolicyModel
    {
        public int MinLength { get; set; }
        public int? MaxLength { get; set; }
        public int MinUppercaseCharacters { get; set; }
        public int MinLowercaseCharacters { get; set; }
        public int MinNumericCharacters { get; set; }
        public int MinSpecialCharacters { get; set; }
    }
}
