using System;
using Org.BouncyCastle.Asn1;
using Melsano.Pki;

namespace Melsano.Pki.Xml
{
	/// <summary>
	/// Stores essential transfer data for the XmlSignature, basically all but the signed document.
	/// </summary>
	internal class XmlSignatureTransferData
	{
		private int version;

		private byte[] signingCertificate;
		private string signatureElementId;
		private DateTimeOffset? signingTime;
		private string signatureElementLocationXPath;
		private NamespaceManager nsm;
		private XmlInsertionOptions signatureElementInsertionOption;
		private byte[] toSignEntityTransferData;
		private byte[] toSignHash;
		private DataObjectFormat dataObjectFormat;
		private CommitmentType commitmentType;
		private bool useClassicEnveloped;

		public XmlSignatureTransferData()
		{
		}

		/// <summary>
		/// Decode accepts versions 1 through this value, while Encode always writes this version
		/// with every field.
		/// </summary>
		private static readonly int CurrentVersion = 3;

		/// <summary>
		/// Transfer data version
		/// </summary>
		public int Version
		{
			get { return this.version; }
		}
		private void setVersion(int value)
		{
			this.version = value;
		}

		/// <summary>
		/// Signing certificate.
		/// </summary>
		public byte[] SigningCertificate
		{
			get { return this.signingCertificate; }
			set { this.signingCertificate = value; }
		}

		/// <summary>
		/// XML signature element ID.
		/// </summary>
		public string SignatureElementId
		{
			get { return this.signatureElementId; }
			set { this.signatureElementId = value; }
		}

		/// <summary>
		/// Signing time.
		/// </summary>
		public DateTimeOffset? SigningTime
		{
			get { return this.signingTime; }
			set { this.signingTime = value; }
		}

		/// <summary>
		/// XPath where to insert signature element.
		/// </summary>
		public string SignatureElementLocationXPath
		{
			get { return this.signatureElementLocationXPath; }
			set { this.signatureElementLocationXPath = value; }
		}

		/// <summary>
		/// Namespaces to use when reconstructing the signed element
		/// </summary>
		public NamespaceManager Nsm
		{
			get { return this.nsm; }
			set { this.nsm = value; }
		}

		/// <summary>
		/// Method of XML signature element insertion.
		/// </summary>
		public XmlInsertionOptions SignatureElementInsertionOption
		{
			get { return this.signatureElementInsertionOption; }
			set { this.signatureElementInsertionOption = value; }
		}

		/// <summary>
		/// Data that was to be signed.
		/// </summary>
		public byte[] ToSignEntityTransferData
		{
			get { return this.toSignEntityTransferData; }
			set { this.toSignEntityTransferData = value; }
		}

		/// <summary>
		/// Hash value of data that was to be signed.
		/// </summary>
		public byte[] ToSignHash
		{
			get { return this.toSignHash; }
			set { this.toSignHash = value; }
		}

		/// <summary>
		/// Data object format.
		/// </summary>
		public DataObjectFormat DataObjectFormat
		{
			get { return this.dataObjectFormat; }
			set { this.dataObjectFormat = value; }
		}

		/// <summary>
		/// Commitment type
		/// </summary>
		public CommitmentType CommitmentType
		{
			get { return this.commitmentType; }
			set { this.commitmentType = value; }
		}
		/// <summary>
		/// Flag to indicate if signature will use the classic enveloped XADES format
		/// </summary>
		public bool UseClassicEnveloped
		{
			get { return this.useClassicEnveloped; }
			set { this.useClassicEnveloped = value; }
		}

		/// <summary>
		/// true if signature supports UseClassicEnveloped property
		/// </summary>
		public bool SupportsUseClassicEnveloped
		{
			// The flag is only present in encoded data from version 3 onward; older data leaves it
			// false.
			get { return this.Version >= 3; }
		}

		/// <summary>
		/// Decodes an XmlSignatureTransferData from byte array.
		/// </summary>
		/// <param name="encoded">Byte array to decode.</param>
		/// <returns>Decoded instance.</returns>
		public static XmlSignatureTransferData Decode(byte[] encoded)
		{
			// Fields are read positionally in the same order Encode writes them, so any reordering
			// breaks older data.
			XmlSignatureTransferData transferData = new XmlSignatureTransferData();

			// Decompress and assign to asn1 final sequence object
			Asn1Sequence asn1Sequence = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(PkiUtil.Decompress(encoded)));

			int seqIndx = 0;

			// Get the version number
			int version = DerInteger.GetInstance(asn1Sequence[seqIndx++]).Value.IntValue;

			if (version < 1 || version > CurrentVersion)
			{
				throw new System.NotSupportedException("Invalid data version: " + version);
			}
			transferData.setVersion(version);

			// 1. First field: signing certificate
			transferData.SigningCertificate = Asn1OctetString.GetInstance(asn1Sequence[seqIndx++]).GetOctets();

			// 2. Second field: document XML signature element ID
			transferData.SignatureElementId = DerUtf8String.GetInstance(asn1Sequence[seqIndx++]).GetString();

			// 3. Third field: signing time
			Int64 signingTimeTicks = BitConverter.ToInt64(Asn1OctetString.GetInstance(asn1Sequence[seqIndx++]).GetOctets(), 0);
			// Encode writes zero ticks when no signing time is set, so zero or less decodes as
			// null.
			if (signingTimeTicks > 0)
			{
				transferData.SigningTime = new DateTimeOffset(signingTimeTicks, TimeSpan.Zero);
			}

			// 4. Fourth field: signature element location
			transferData.SignatureElementLocationXPath = DerUtf8String.GetInstance(asn1Sequence[seqIndx++]).GetString();
			// Encode writes an empty string for a null XPath, and that empty string is mapped back
			// to null here.
			if (transferData.SignatureElementLocationXPath == string.Empty)
			{
				transferData.SignatureElementLocationXPath = null;
			}

			// The namespace set has no numbered comment but occupies the position right after the
			// XPath in every version.
			transferData.Nsm = decodeNamespaces(Asn1Set.GetInstance(asn1Sequence[seqIndx++]));

			// 5. Fifth field: signature element insertion mode
			transferData.SignatureElementInsertionOption = (XmlInsertionOptions)DerInteger.GetInstance(asn1Sequence[seqIndx++]).Value.IntValue;

			// 6. Sixth field: data to be signed
			transferData.ToSignEntityTransferData = Asn1OctetString.GetInstance(asn1Sequence[seqIndx++]).GetOctets();
			// An empty octet string stands for null because Encode writes an empty array in its
			// place.
			if (transferData.ToSignEntityTransferData.Length == 0)
			{
				transferData.ToSignEntityTransferData = null;
			}

			// 7. Seventh field: xml element hash value
			transferData.ToSignHash = Asn1OctetString.GetInstance(asn1Sequence[seqIndx++]).GetOctets();

			// Commitment type and data object format fields exist only from version 2; earlier
			// data leaves them null.
			if (version >= 2)
			{
				// 9. Nineth field: commitment type
				string commitmentTypeOid = DerUtf8String.GetInstance(asn1Sequence[seqIndx++]).GetString();
				string commitmentTypeDescription = DerUtf8String.GetInstance(asn1Sequence[seqIndx++]).GetString();
				commitmentTypeDescription = string.IsNullOrEmpty(commitmentTypeDescription) ? null : commitmentTypeDescription;

				// An empty OID means no commitment type; its description is meaningful only when
				// the OID is present.
				transferData.CommitmentType = string.IsNullOrEmpty(commitmentTypeOid) ? null : CommitmentType.GetInstance(commitmentTypeOid, commitmentTypeDescription);

				// 10. Tenth field: data object format
				string dataObjectFormatDescription = DerUtf8String.GetInstance(asn1Sequence[seqIndx++]).GetString();
				transferData.DataObjectFormat = string.IsNullOrEmpty(dataObjectFormatDescription) ? null : new DataObjectFormat() { Description = dataObjectFormatDescription };

			}

			if (version >= 3)
			{
				// bool.Parse reads the text written by bool.ToString, "True" or "False", and
				// throws on anything else.
				transferData.UseClassicEnveloped = bool.Parse(DerUtf8String.GetInstance(asn1Sequence[seqIndx++]).GetString());
			}

			return transferData;
		}

		/// <summary>
		/// Encodes XmlSignatureTransferData as byte array.
		/// </summary>
		/// <returns>Byte array containing encoded data.</returns>
		public byte[] Encode()
		{
			Asn1EncodableVector asn1Vec = new Asn1EncodableVector();

			asn1Vec.Add(new DerInteger(CurrentVersion));

			// 1. First field: signing certificate
			asn1Vec.Add(new DerOctetString(SigningCertificate));

			// 2. Second field: document id for use in signature
			asn1Vec.Add(new DerUtf8String(SignatureElementId ?? string.Empty));

			// 3. Third field: signing time
			asn1Vec.Add(new BerOctetString(BitConverter.GetBytes(SigningTime.HasValue ? SigningTime.Value.UtcTicks : 0L)));

			// 4. Fourth field: signature element location
			asn1Vec.Add(new DerUtf8String(SignatureElementLocationXPath ?? string.Empty));

			asn1Vec.Add(encodeNamespaces());

			// 5. Fifth field: signature element insertion mode
			asn1Vec.Add(new DerInteger((int)SignatureElementInsertionOption));

			// 6. Sixth field: data to be signed
			asn1Vec.Add(new DerOctetString(ToSignEntityTransferData ?? new byte[] { }));

			// 7. Seventh field: xml element hash value
			asn1Vec.Add(new DerOctetString(ToSignHash));

			// 9. Nineth field: commitment type
			asn1Vec.Add(new DerUtf8String(this.CommitmentType != null ? this.CommitmentType.Oid : string.Empty));
			// A commitment type with a null description would make this constructor receive null.
			asn1Vec.Add(new DerUtf8String(this.CommitmentType != null ? this.CommitmentType.Description : string.Empty));

			// 10. Tenth field: data object format
			asn1Vec.Add(new DerUtf8String(this.DataObjectFormat != null ? this.DataObjectFormat.Description : string.Empty));

			// 11. Eleventh field: classic enveloped flag
			asn1Vec.Add(new DerUtf8String(this.UseClassicEnveloped.ToString()));

			// Compress the resulting byte array
			return PkiUtil.Compress(new DerSequence(asn1Vec).GetEncoded());

		}

		/// <summary>
		/// A null manager or one with no namespaces encodes as an empty set, which decodes to an
		/// empty manager rather than null.
		/// </summary>
		private Asn1Set encodeNamespaces()
		{
			if (this.Nsm == null || !(this.Nsm.Namespaces.ListAny()))
			{
				return new DerSet();
			}
			Asn1EncodableVector asn1Vec = new Asn1EncodableVector();
			foreach (Namespace nsmNamespace in Nsm.Namespaces)
			{
				// put in the final vector the namespace information
				Asn1EncodableVector nsVec = new Asn1EncodableVector();

				// First - the prefix
				nsVec.Add(new DerUtf8String(nsmNamespace.Prefix));
				// Second - the Uri
				nsVec.Add(new DerUtf8String(nsmNamespace.Uri));

				// Finally add the namespace information to the final vector
				asn1Vec.Add(new DerSequence(nsVec));
			}

			// The set is built unsorted, so the namespaces are written in the manager's order
			// rather than DER-sorted.
			return new DLSet(asn1Vec);
		}

		/// <summary>
		/// Each element must be a two-item sequence, prefix then URI, as written by
		/// encodeNamespaces.
		/// </summary>
		private static NamespaceManager decodeNamespaces(Asn1Set nsSet)
		{
			NamespaceManager nsm = new NamespaceManager();

			for (int j = 0; j < nsSet.Count; j++)
			{
				Asn1Sequence nsAsn1 = Asn1Sequence.GetInstance(nsSet[j]);
				// decode prefix
				string decodedPrefix = DerUtf8String.GetInstance(nsAsn1[0]).GetString();
				// decode uri
				string decodedUri = DerUtf8String.GetInstance(nsAsn1[1]).GetString();
				// add namespace
				nsm.AddNamespace(decodedPrefix, decodedUri);
			}
			return nsm;
		}
	}
}
