/*
 * Lists the subscription-level roles that the authorization, access and user types use as their
 * role type. Numbering is implicit and starts at 0.
 */
namespace CyvoNex.Cadastro.Api
{
    public enum Roles
    {
        /// <summary>
        /// Each member's value is its position in the list: SignerAdmin is 4, Admin is 20 and
        /// Monitor is 21.
        /// </summary>
        CensecOperadorCep = 0,
        CensecOperadorCesdi, 
        CensecOperadorRcto,
        CensecOperadorSinalPublico,
        SignerAdmin,
        SignerManager,
        SignerBasic,
        AmpliaRegAdministrator,
        AmpliaRegValidator,
        AmpliaRegReviewer,
        AmpliaRegManager,
        AmpliaRegMonitor,
        BackupAdmin,
        BackupClient,
        BackupMonitor,
        NBackupWorker,
        GrantBioAdmin,
        GrantBioManager,
        GrantBioMonitor,
        GrantBioWorker,
        Admin,
        Monitor,
    }
}
