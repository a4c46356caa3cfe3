/*
 * Holds a DSA public key as .NET DSAParameters converted from BouncyCastle ASN.1 values;
 * GetInstance is the only shown path that fills the parameters, and KeySize is derived from the
 * prime P.
 */
using System;
using System.Security.Cryptography;

using BC = Org.BouncyCastle;
using BCM = Org.BouncyCastle.Math;

namespace Melsano.Pki {
	/// <summary>
	/// A DSA public key.
	/// </summary>
	public class DSAPublicKey : PublicKey {
		private DSAParameters dsaParameters;
		
		public DSAPublicKey() : base(null) {}

		public override PKAlgorithm Algorithm {
			get { return PKAlgorithm.DSA; }
		}

		internal static DSAPublicKey GetInstance(
					BC.Asn1.X509.DsaParameter parameters,
					BC.Asn1.DerInteger y
				) {
			DSAPublicKey key = new DSAPublicKey();
			key.setDSAParameters(new DSAParameters() {
				P = parameters.P.ToByteArrayUnsigned(),
				Q = parameters.Q.ToByteArrayUnsigned(),
				G = parameters.G.ToByteArrayUnsigned(),
				Y = y.PositiveValue.ToByteArrayUnsigned()
			});
			return key;
		}

		public DSAParameters DSAParameters {
			get { return dsaParameters; }
		}
		
		private void setDSAParameters(DSAParameters parameters) {
			dsaParameters = parameters;
		}
		
		public override int KeySize {
			get {
				// The unsigned byte length of P times eight: a 128-byte P gives 1024. Before any
				// parameters are set, P is null and this throws.
				return DSAParameters.P.Length * 8;
			}
		}
	}
}
