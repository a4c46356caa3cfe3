/*
 * Lists the pricing categories read into Pricing.Category, including an international variant of
 * Authentication.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    /// <summary>
    /// Category of conversation
    /// </summary>
    public enum PrincingCategory
    {
        Authentication,
        Authentication_international,
        Marketing,
        Utility,
        Service,
        Referral_conversion,
    }
}
