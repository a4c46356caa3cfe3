/*
 * One audit policy name with its auditing setting, kept as text.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class AuditPolicyData
    {
        public string? PolicyName { get; set; }
        public string? AuditingSetting { get; set; }
    }
}
