using System;
using System.Numerics;

using BC = Org.BouncyCastle;

namespace Melsano.Pki
{
	/// <summary>
	/// Information of a timestamp token, parsed from the <code>content</code> of a timestamp.
	/// </summary>
	public class TstInfo
	{

		/// <summary>
		/// The DER-encoded value of an ASN.1 <code>TSTInfo</code> (RFC 3161), which is wrapped by the CMS envelope (a SignedData structrure). Corresponds to <code>encapContentInfo.eContent.tstInfo</code> from the TST.
		/// </summary>
		public byte[] EncodedValue { get; private set; }

		/// <summary>
		/// The <code>TSTInfo</code> ASN.1 object.
		/// </summary>
		internal BC.Asn1.Tsp.TstInfo Asn1Object { get; private set; }

		/// <summary>
		/// The policy Id of the TST, corresponds to <code>policy</code> from the TSTInfo.
		/// </summary>
		public string PolicyId { get; private set; }

		/// <summary>
		/// The message imprint of the TST, corresponds to <code>messageImprint</code> from the TSTInfo.
		/// </summary>
		public DigestAlgorithmAndValue MessageImprint { get; private set; }

		/// <summary>
		/// The serial number of the TST, corresponds to <code>serialNumber</code> from the TSTInfo.
		/// </summary>
		public BigInteger SerialNumber { get; private set; }

		/// <summary>
		/// The generation time of the TST, corresponds to <code>genTime</code> from the TSTInfo.
		/// </summary>
		public DateTimeOffset GenTime { get; private set; }

		/// <summary>
		/// The nonce value, if it exists.
		/// </summary>
		public BigInteger? Nonce { get; private set; }

		/// <summary>
		/// The nonce value in bytes, if it exists.
		/// </summary>
		/// <returns>the nonce bytes, if it exists</returns>
		public byte[] NonceBytes { get; private set; }

		/// <summary>
		/// content must be a DER-encoded TSTInfo. Parse errors from Bouncy Castle propagate out of
		/// the constructor, after EncodedValue is already set.
		/// </summary>
		private TstInfo(byte[] content) {

			EncodedValue = content;

			this.Asn1Object = BC.Asn1.Tsp.TstInfo.GetInstance(InternalUtil.ToAsn1Object(content));
			PolicyId = Asn1Object.Policy.Id;
			DigestAlgorithm messageDigestAlgorithm = DigestAlgorithm.GetInstanceFromAsn1Object(Asn1Object.MessageImprint.HashAlgorithm);
			byte[] messageDigestValue = Asn1Object.MessageImprint.GetHashedMessage();
			MessageImprint = new DigestAlgorithmAndValue(messageDigestAlgorithm, messageDigestValue);
			// Serial numbers can be longer than 64 bits, hence BigInteger rather than a fixed-size
			// integer.
			SerialNumber = Asn1Object.SerialNumber.ToNetBigInteger();
			GenTime = Asn1Object.GenTime.ToDateTimeOffset();
			// The nonce is optional. When it is absent, both Nonce and NonceBytes stay null.
			if (Asn1Object.Nonce != null) {
				Nonce = Asn1Object.Nonce.ToNetBigInteger();
				NonceBytes = Asn1Object.Nonce.Bytes;
			}
		}

		/// <summary>
		/// Decodes the <code>content</code> signed attribute of a timestamp.
		/// </summary>
		/// <param name="content">the encoded TST</param>
		/// <returns>the TSTInfo of the timestamp</returns>
		public static TstInfo Decode(byte[] content) {
			return new TstInfo(content);
		}
	}
}
