/*
 * Advanced search settings: a Disabled switch, and for contacts and for external users one allow
 * flag and one default flag.
 */
namespace Melsano.Signer.Api.Settings {
    public class AdvancedSearchConfigModel {
        public bool Disabled { get; set; }
        public bool AllowIncludeContacts { get; set; }
        public bool DefaultIncludeContacts { get; set; }
        public bool AllowIncludeExternalUsers { get; set; }
        public bool DefaultIncludeExternalUsers { get; set; }
    }
}
