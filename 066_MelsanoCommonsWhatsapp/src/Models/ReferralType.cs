/*
 * Names the two referral sources: an ad or a post.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    public enum ReferralType
    {
        Ad,
        Post,
    }
}
