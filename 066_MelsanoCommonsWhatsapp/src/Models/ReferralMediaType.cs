/*
 * Names the two media kinds a referral can carry.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    public enum ReferralMediaType
    {
        Image,
        Video
    }
}
