/*
 * Marker attribute for properties only, with no members, placed on the social-name columns of
 * report row models.
 */
using System; 

namespace Melsano.Signer.Site.Services.Reports.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SocialNameColumnAttribute : Attribute
    {
    }
}
