/*
 * Mirrors RSAParameters as a class with settable byte-array properties that a JSON serializer can
 * read and write. CopyFrom and ToRSAParameters convert between the two field by field.
 */
using System.Security.Cryptography;

namespace Melsano.PkiExpress {
    /// <summary>
    /// Representation of RSA parameters suited to JSON serialization.
    /// </summary>
    internal class RSAParametersModel {

        public RSAParametersModel() { }

        public byte[] D { get; set; }
        public byte[] DP { get; set; }
        public byte[] DQ { get; set; }
        public byte[] Exponent { get; set; }
        public byte[] InverseQ { get; set; }
        public byte[] Modulus { get; set; }
        public byte[] P { get; set; }
        public byte[] Q { get; set; }

        /// <summary>
        /// Copies array references, not contents; members that are null in the source, such as D in
        /// a public-only export, stay null.
        /// </summary>
        public static RSAParametersModel CopyFrom(RSAParameters rsaParams) {
            return new RSAParametersModel {
                D = rsaParams.D,
                DP = rsaParams.DP,
                DQ = rsaParams.DQ,
                Exponent = rsaParams.Exponent,
                InverseQ = rsaParams.InverseQ,
                Modulus = rsaParams.Modulus,
                P = rsaParams.P,
                Q = rsaParams.Q
            };
        }

        /// <summary>
        /// The returned struct shares this model's arrays, so later changes to them show in both.
        /// </summary>
        public RSAParameters ToRSAParameters() {
            return new RSAParameters {
                D = this.D,
                DP = this.DP,
                DQ = this.DQ,
                Exponent = this.Exponent,
                InverseQ = this.InverseQ,
                Modulus = this.Modulus,
                P = this.P,
                Q = this.Q
            };
        }

    }

}
