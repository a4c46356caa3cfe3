/*
 * Content types for a Zenvia message, with template the only one.
 */
namespace Melsano.Commons.Whatsapp.Models.Zenvia
{
    public enum ZenviaMessageContentTypes
    {
        template,
    }
}
