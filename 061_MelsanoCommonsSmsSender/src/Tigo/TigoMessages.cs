/*
 * Holds one internal Tigo constant, the text "success", named as the success message.
 */
namespace Melsano.Commons.SmsSender.Tigo;
internal static class TigoMessages
{
    public const string Success = "success";
}
