using Melsano.Pki;

namespace Melsano.Pki.Pkcs11 {
    /// <summary>
    /// Pairs a PKCS#11 library handle with a holder count, both held in settable properties.
    /// </summary>
    internal class Pkcs11ModuleReference {
        public Net.Pkcs11Interop.HighLevelAPI.IPkcs11Library P11Module { get; set; }

        public int ReferenceCount { get; set; }

        public Pkcs11ModuleReference(Net.Pkcs11Interop.HighLevelAPI.IPkcs11Library p11Module) {
            // The count starts at zero because the constructor does not count any holder itself.
            ReferenceCount = 0;
            P11Module = p11Module;
        }
    }
}
