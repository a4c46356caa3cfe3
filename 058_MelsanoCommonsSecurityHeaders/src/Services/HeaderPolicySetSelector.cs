using Microsoft.AspNetCore.Http;

namespace Melsano.Commons.SecurityHeaders.Services
{
    /// <summary>
    /// A service to get the <see cref="HeaderPolicySetAttribute"/> of the current header.
    /// </summary>
    internal class HeaderPolicySetSelector : IHeaderPolicySetSelector
    {
        /// <inheritdoc/>
        public string GetPolicySetName(HttpContext context)
        {
            // Falls back to the default set when nothing chose one, or when the stored value was
            // not a string.
            return context.GetHeaderPolicySet() ?? HeaderPolicySet.DefaultName;
        }
    }
}
