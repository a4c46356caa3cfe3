/*
 * Screen saver settings for one user account, with whether the profile was loaded, the enabled
 * state, timeout and a secure flag.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class ScreenSaverData
    {
        public string? UserSid { get; set; }
        public string? UserName { get; set; }
        public bool UserIsLoaded { get; set; }
        public bool IsEnabled { get; set; }
        public int Timeout { get; set; }
        public bool ScreensaverIsSecure { get; set; }
    }
}
