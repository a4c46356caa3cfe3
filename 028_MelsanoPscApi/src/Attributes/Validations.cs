using System;

namespace Melsano.Psc.Api.Attributes
{
    public static class Validations
    {
        /// <summary>
        /// An absolute URI of any scheme (apps register custom schemes as redirect URIs).
        /// </summary>
        public static bool IsValidUri(string uri)
        {
            return Uri.TryCreate(uri, UriKind.Absolute, out _);
        }
    }
}
