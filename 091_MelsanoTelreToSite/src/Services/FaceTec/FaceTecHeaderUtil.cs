/*
 * Returns the sixth pipe-separated field of the given string, or null when the input is null or
 * has fewer than six fields.
 */
namespace Melsano.TelreTo.Site.Services.FaceTec
{
    public static class FaceTecHeaderUtil
    {
        public static string GetInstallationId(string faceTecUserAgent)
        {
            try
            {
                const char sep = '|';
                // Zero-based, so "a|b|c|d|e|f" yields "f".
                const int i_InstallationId = 5;

                return faceTecUserAgent.Split(sep)[i_InstallationId];
            }
            catch (System.Exception)
            {
            }
            return null;
        }
    }
}
