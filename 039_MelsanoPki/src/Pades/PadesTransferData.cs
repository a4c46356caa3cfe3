/*
 * Packs the state of a PAdES signing session (certificate, field name, placeholder PDF, CMS
 * length, bytes to sign, certification level, byte range, DSS flag) into a compressed ASN.1
 * sequence and restores it from one. Encode writes the fields in a fixed order and GetInstance
 * reads them back by position. The Version value decides how many trailing fields are present.
 * GetRangeStream rebuilds the signed byte ranges of the placeholder PDF from the restored data.
 */
using System;
using BC = Org.BouncyCastle;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using Melsano.Pki;
using Melsano.Pki.Pades;

namespace Melsano.Pki.Pades {

	// TLV objects (tags and lengths):
	// 30 nn - Sequence
	// 04 nn - OctetString
	// 02 nn - Integer
	// 
	// Sequence:
	//  - Version, Integer
	//  - Certificate, OctetString
	//  - SignatureFieldName, OctetString
	//  - DummyPadesContent, OctetString
	//  - CmsLength, Integer
	//  - ToSignBytes, OctetString
	//  - CertificationLevel, Integer
	//  - ByteRange, OctetString
	//  - HasDss, Boolean
	//
	internal class PadesTransferData {
		/// <summary>
		/// Separates offset from count and also one segment from the next in the encoded byte
		/// range.
		/// </summary>
		private static readonly char RANGES_SEPARATOR = ';';

		public int Version { get; set; }

		public MemoryStream DummyPadesStream { get; set; }

		public byte[] DummyPadesContent { get; set; }

		public byte[] Certificate { get; set; }

		public string SignatureFieldName { get; set; }

		public int CmsLength { get; set; }

		public byte[] ToSignBytes { get; set; }

		public PadesCertificationLevel? CertificationLevel { get; set; }

		public List<BufferSegment> ByteRange { get; set; }

		public bool HasDss { get; set; }

		public PadesTransferData(
			int? version,
			byte[] cert,
			string sigFieldName,
			MemoryStream dummyPadesStream,
			int cmsLength,
			byte[] toSignBytes,
			PadesCertificationLevel? certLevel,
			List<BufferSegment> byteRange,
			bool hasDss
		) {
			// A null version becomes 5, the highest level handled here, so Encode writes all nine
			// fields.
			this.Version = version.GetValueOrDefault(5);
			this.Certificate = cert;
			this.SignatureFieldName = sigFieldName;
			this.DummyPadesStream = dummyPadesStream;
			this.CmsLength = cmsLength;
			this.ToSignBytes = toSignBytes;
			this.CertificationLevel = certLevel;
			this.ByteRange = byteRange;
			this.HasDss = hasDss;
		}

		// Segmented buffer with the dummy pades content
		public SegmentedMemoryBuffer GetRangeStream() {
			// With a stored byte range the buffer is sliced directly; otherwise the PDF is
			// reopened from DummyPadesContent to find the field's range. Either path needs
			// DummyPadesContent set.
			if (ByteRange != null)
				return new SegmentedMemoryBuffer(this.DummyPadesContent, ByteRange);

			return PadesSignature.Open(this.DummyPadesContent).GetRangeStream(this.SignatureFieldName);
		}

		public static PadesTransferData GetInstance(byte[] bytes) {
			var input = new BC.Asn1.Asn1InputStream(PkiUtil.Decompress(bytes));
			var sequence = BC.Asn1.Asn1Sequence.GetInstance(input.ReadObject());

			// Field index n (n from 5 to 8) is present only when version exceeds n - 4. For
			// example, version 3 carries seven elements and leaves ByteRange null and HasDss
			// false.
			int version = BC.Asn1.DerInteger.GetInstance(sequence[0]).Value.IntValue;

			byte[] cert = BC.Asn1.Asn1OctetString.GetInstance(sequence[1]).GetOctets();
			string sigFieldName = Encoding.UTF8.GetString(BC.Asn1.Asn1OctetString.GetInstance(sequence[2]).GetOctets());
			byte[] dummyPadesContent = BC.Asn1.Asn1OctetString.GetInstance(sequence[3]).GetOctets();
			int cmsLength = BC.Asn1.DerInteger.GetInstance(sequence[4]).Value.IntValue;
			byte[] toSignBytes = null;
			if (version > 1)
				toSignBytes = BC.Asn1.Asn1OctetString.GetInstance(sequence[5]).GetOctets();
			PadesCertificationLevel? certificationLevel = null;
			if (version > 2)
				certificationLevel = (PadesCertificationLevel)BC.Asn1.DerInteger.GetInstance(sequence[6]).Value.IntValue;
			List<BufferSegment> byteRange = null;
			if (version > 3)
				byteRange = decodeByteRange(BC.Asn1.Asn1OctetString.GetInstance(sequence[7]).GetOctets());
			bool hasDss = false;
			if (version > 4)
				hasDss = BC.Asn1.DerBoolean.GetInstance(sequence[8]).IsTrue;

			// The placeholder PDF comes back as DummyPadesContent with a null stream. Encode reads
			// DummyPadesStream, so a decoded instance needs that stream set before it is
			// re-encoded.
			return new PadesTransferData(version, cert, sigFieldName, dummyPadesStream: null, cmsLength: cmsLength, toSignBytes: toSignBytes,
				certLevel: certificationLevel, byteRange: byteRange, hasDss: hasDss) {
				DummyPadesContent = dummyPadesContent
			};
		}

		public byte[] Encode() {
			var sv = new BC.Asn1.Asn1EncodableVector();

			sv.Add(new BC.Asn1.DerInteger(Version));
			sv.Add(new BC.Asn1.DerOctetString(Certificate));
			sv.Add(new BC.Asn1.DerOctetString(Encoding.UTF8.GetBytes(SignatureFieldName)));
			sv.Add(new BC.Asn1.DerOctetString(DummyPadesStream.ToArray()));
			sv.Add(new BC.Asn1.DerInteger(CmsLength));
			// These version checks mirror the ones in GetInstance, so the field positions line up
			// when the data is read back.
			if (Version > 1)
				sv.Add(new BC.Asn1.DerOctetString(ToSignBytes));
			if (Version > 2)
				sv.Add(new BC.Asn1.DerInteger((int)CertificationLevel.GetValueOrDefault()));
			if (Version > 3)
				sv.Add(new BC.Asn1.DerOctetString(getEncodedByteRange()));
			if (Version > 4)
				sv.Add(BC.Asn1.DerBoolean.GetInstance(HasDss));

			return PkiUtil.Compress(new BC.Asn1.BerSequence(sv).GetEncoded());
		}

		private byte[] getEncodedByteRange() {
			if(ByteRange.ListAny() == false)
				throw new ArgumentNullException(nameof(ByteRange));

			// For example, segments (0, 100) and (200, 50) encode as "0;100;200;50".
			var encodedByteRange = string.Join(string.Format("{0}", RANGES_SEPARATOR), ByteRange.Select(br => string.Format("{0}{1}{2}", br.Offset, RANGES_SEPARATOR, br.Count)));
			return Encoding.UTF8.GetBytes(encodedByteRange);
		}

		private static List<BufferSegment> decodeByteRange(byte[] bytes) {
			var byteRange = new List<BufferSegment>();

			var encodedByteRange = Encoding.UTF8.GetString(bytes);
			// Values are read in pairs of offset and count. An empty input splits into one empty
			// entry, which fails to parse and throws ArgumentException.
			var ranges = encodedByteRange.Split(RANGES_SEPARATOR);
			for (int i = 0; i < ranges.Length;) {
				int offset;
				int count;
				if (!int.TryParse(ranges[i++], out offset) || !int.TryParse(ranges[i++], out count))
					throw new ArgumentException("Not a valid ByteRange:" + encodedByteRange);
				byteRange.Add(new BufferSegment(offset, count));
			}
			return byteRange;
		}
	}
}
