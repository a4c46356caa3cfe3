using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.Spa.Engine.Services
{
    /// <summary>
    /// Provides a static class to help MimeTypeService validations
    /// </summary>
    public static class MimeTypeServiceExtensions
    {
        /// <summary>
        /// Uses MimeTypeService.isAllowed and throws an ApiException if not allowed
        /// </summary>
        public static void EnsureIsAllowed(this IMimeTypeService mimeTypeService, string type)
        {
            // The error carries CONTENT_TYPE_NOT_ALLOWED and repeats the rejected type, quoted, in
            // its message. Allowed types return without effect.
            if (!mimeTypeService.IsAllowed(type))
            {
                throw new ApiException(ErrorCodes.CONTENT_TYPE_NOT_ALLOWED, $"Content type not allowed: '{type}'");
            }
        }
    }
}
