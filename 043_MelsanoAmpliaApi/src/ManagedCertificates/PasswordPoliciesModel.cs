/*
 * Groups separate PIN and PUK policies, each giving a minimum length, an optional maximum and
 * minimum counts per character class.
 */
namespace Melsano.Amplia.Api.ManagedCertificates
{
    public class PasswordPoliciesModel
    {
        public PasswordPolicyModel PinPolicy { get; set; }
        public PasswordPolicyModel PukPolicy { get; set; }
    }

    public class PasswordPolicyModel
    {
        public int MinLength { get; set; }
        /// <summary>
        /// Nullable unlike MinLength, so a policy may omit a maximum.
        /// </summary>
        public int? MaxLength { get; set; }
        public int MinUppercaseLetters { get; set; }
        public int MinLowercaseLetters { get; set; }
        public int MinDigits { get; set; }

        /// <summary>
        /// Characters in this set: !@#$%^&amp;*()_+-={}[]
        /// </summary>
        public int MinSpecialCaracters { get; set; }
    }
}
