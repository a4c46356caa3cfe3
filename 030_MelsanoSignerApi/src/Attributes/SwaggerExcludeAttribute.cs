using System;

namespace Melsano.Signer.Api.Attributes
{
    /// <summary>
    /// Marks a property the API documentation leaves out (read by the site's schema filter).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SwaggerExcludeAttribute : Attribute
    {
    }
}
