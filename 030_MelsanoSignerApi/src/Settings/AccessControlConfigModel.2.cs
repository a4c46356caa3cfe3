/*
 * Settings object with two independent access flags, IsOpen and BlockPersonalAccounts, each false
 * unless set.
 */
namespace Melsano.Signer.Api.Settings {
    public class AccessControlConfigModel {
        public bool IsOpen { get; set; }
        public bool BlockPersonalAccounts { get; set; }
    }
}
