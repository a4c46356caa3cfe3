/*
 * Role identifiers valued 1 (Coordinator) through 9 (Support) in declared order; 0 names no role.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum Roles 
    {
        Coordinator = 1,
        ValidationAgent,
        ConfirmationAgent,
        Supervisor,
        ElectronicRegistrationAuthority,
        Auditor,
        SaleApp,
        PkiBrazilDailyReportSender,
        Support
    }
}
