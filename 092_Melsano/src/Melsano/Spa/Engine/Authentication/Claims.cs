/*
 * Defines claim-type identifier strings as constants; being compile-time constants, their values
 * are copied into every assembly that references them.
 */
namespace Melsano.Spa.Engine.Authentication
{
    public static class Claims
    {
        public const string AppId = "http://spa3.lanleno.com/appid";
        public const string AgentId = "http://spa3.lanleno.com/agentid";
        public const string ApplicationKeyId = "http://spa3.lanleno.com/applicationkeyid";
        public const string IsParent = "http://spa3.lanleno.com/isParent";
        public const string SubscriptionAccessPrefix = "http://spa3.lanleno.com/sa";
        public const string IsLocked = "http://spa3.lanleno.com/islocked";
    }
}
