using System;

namespace Melsano.Pki.Cades {

    #pragma warning disable 612

    /// <summary>
    /// The Cades Policy for the Italy profiles.
    /// </summary>
    [Obsolete]
    public class ItalyCadesPolicySpec : CadesPolicySpec {

        /// <summary>
        /// Policy for Cades BES.
        /// </summary>
        public static CadesPolicySpec GetCadesBes() {
            // This only delegates to CadesPolicySpec.PkiItaly, which new code can call directly.
            return CadesPolicySpec.PkiItaly.GetCadesBes();
        }

        /// <summary>
        /// Policy for Cades T.
        /// </summary>
        public static CadesPolicySpec GetCadesT() {
            // This delegates to CadesPolicySpec.PkiItaly, so both entry points return the same
            // policy.
            return CadesPolicySpec.PkiItaly.GetCadesT();
        }
    }

    #pragma warning restore 612
}
