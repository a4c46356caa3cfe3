/*
 * Holds a minimum length and minimum counts of each character class for a password policy, and
 * ToModel copies them into the API's PasswordPolicyModel.
 */
using Melsano.Amplia.Api.ManagedCertificates;

namespace Melsano.Amplia.Site.Configuration
{
    public class PasswordPolicyConfig
    {
        public int MinLength { get; set; }

        public int MinUppercaseLetters { get; set; }

        public int MinLowercaseLetters { get; set; }

        public int MinSpecialCaracters { get; set; }

        public int MinDigits { get; set; }

        /// <summary>
        /// MaxLength comes only from the caller because this config has no maximum of its own, so
        /// omitting it leaves MaxLength null.
        /// </summary>
        public PasswordPolicyModel ToModel(int? maxLength = null)
        {
            return new PasswordPolicyModel
            {
                MaxLength = maxLength,
                MinLength = MinLength,
                MinUppercaseLetters = MinUppercaseLetters,
                MinLowercaseLetters = MinLowercaseLetters,
                MinSpecialCaracters = MinSpecialCaracters,
                MinDigits = MinDigits
            };
        }
    }
}
