/*
 * Carries only the two restore flags, both false unless set.
 */
namespace Melsano.Signer.Api.Documents
{
    public class DocumentRecoveryPermissionsModel
    {
        public bool RestoreDeleted { get; set; }
        public bool RestoreStatus { get; set; }
    }
}
