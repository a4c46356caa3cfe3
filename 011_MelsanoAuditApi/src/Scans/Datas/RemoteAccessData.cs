/*
 * Nullable flags that default to null, so an unknown setting stays distinct from a disabled one.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class RemoteAccessData
    {
        public bool? RemoteAssistanceEnabled { get; set; } = null;
        public bool? RemoteDesktopEnabled { get; set; } = null;
    }
}
