using System.Security.Cryptography;
using Melsano.WebPkiApp.Base;

namespace Mobile.Tests;

// 085's pairing with a computer: the computer's QR code carries the X of its P-256 key; the phone answers
// with its ephemeral X||Y and both sides hash the ECDH shared value with SHA-256.
public class MobilePairingTests
{
	[Fact]
	public void PhoneAndComputerAgreeOnTheSessionSecret()
	{
		// ECCreateSecret rebuilds the computer's point with an odd Y (prefix 0x03): take such a key.
		ECDiffieHellman computer;
		ECParameters p;
		do
		{
			computer = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
			p = computer.ExportParameters(false);
		} while ((p.Q.Y[^1] & 1) == 0);

		var phone = ECCrypto.ECCreateSecret(p.Q.X);

		Assert.Equal(64, phone.EncodedXY.Length);
		using var phonePublic = ECDiffieHellman.Create(new ECParameters
		{
			Curve = ECCurve.NamedCurves.nistP256,
			Q = new ECPoint { X = phone.EncodedXY[..32], Y = phone.EncodedXY[32..] },
		});
		var computerSecret = computer.DeriveKeyFromHash(phonePublic.PublicKey, HashAlgorithmName.SHA256);
		Assert.Equal(computerSecret, phone.Secret);
		Assert.NotEqual(phone.Secret, ECCrypto.ECCreateSecret(p.Q.X).Secret);
	}
}
