/*
 * Account password and lockout policy as reported by a scan, with every value kept as a string
 * except the SecPolExists flag.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class AccountPolicyData
    {
        public string? MinimumPasswordAge { get; set; }
        public string? MaximumPasswordAge { get; set; }
        public string? MinimumPasswordLength { get; set; }
        public string? PasswordHistorySize { get; set; }
        public string? LockoutBadCount { get; set; }
        public string? LockoutDuration { get; set; }
        public string? ResetLockoutCount { get; set; }
        /// <summary>
        /// Plain bool rather than nullable, so it reads false when absent instead of null.
        /// </summary>
        public bool SecPolExists { get; set; }
        public string? PasswordComplexity { get; set; }
        public string? ClearTextPassword { get; set; }
    }
}
