/*
 * Constant names of three custom HTTP headers for issue-session and session state.
 */
namespace Melsano.Amplia.Api
{
    public static class HeaderNames
    {
        public const string IssueSessionState = "X-Issue-Session-State";
        public const string SessionState = "X-Session-State";
        public const string SessionExpiresIn = "X-Session-Expires-In";
    }
}
