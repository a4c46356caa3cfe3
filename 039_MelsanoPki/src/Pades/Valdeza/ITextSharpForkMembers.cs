// The members the modified iTextSharp 4 fork added to its PdfReader, PdfObject, PdfStamper and
// PdfSignatureAppearance, written here over the served iTextSharp.LGPLv2.Core: members the
// package keeps internal or private are reached by reflection.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades.Valdeza {

	/// <summary>
	/// A PdfReader that reports every entry of every cross-reference section (tables and streams)
	/// of all revisions to CustomAddXReference, once the document has been read.
	/// </summary>
	internal class XReferencesPdfReader : PdfReader {

		public XReferencesPdfReader(byte[] pdf) : base(pdf) {
			foreach (var offset in new SortedSet<int>(XrefByteOffset)) {
				readXReferenceSection(offset);
			}
		}

		/// <summary>
		/// Called for each cross-reference entry; an entry of type 2 (inside an object stream) comes
		/// with isStream, its index in the stream as offset and the stream's number as generation.
		/// </summary>
		protected virtual void CustomAddXReference(int offset, int number, int generation, PdfObject pdfObject = null,
			bool isStream = false, bool isFromStream = false, int? offsetStreams = null, int? numStreams = null) {
			if (pdfObject != null) {
				pdfObject.ReadOffset = offset;
				pdfObject.ReadNumber = number;
				pdfObject.ReadGeneration = generation;
			}
		}

		/// <summary>
		/// Reads the object at the tokeniser's position; a stream gets its length from its
		/// /Length entry, so its bytes can be read.
		/// </summary>
		protected new PdfObject ReadPrObject() {
			var obj = base.ReadPrObject();
			if (obj is PrStream stream && stream.Length == 0 && stream.GetAsNumber(PdfName.LENGTH) is PdfNumber length) {
				stream.Length = length.IntValue;
			}
			return obj;
		}

		private void readXReferenceSection(int offset) {
			Tokens.Seek(offset);
			Tokens.NextValidToken();
			if (Tokens.StringValue == "xref") {
				while (true) {
					Tokens.NextValidToken();
					if (Tokens.StringValue == "trailer") {
						return;
					}
					var start = Tokens.IntValue;
					Tokens.NextValidToken();
					var count = Tokens.IntValue;
					for (var k = 0; k < count; k++) {
						Tokens.NextValidToken();
						var pos = Tokens.IntValue;
						Tokens.NextValidToken();
						var gen = Tokens.IntValue;
						Tokens.NextValidToken();
						if (Tokens.StringValue == "n") {
							CustomAddXReference(pos, start + k, gen);
						}
					}
				}
			}
			if (Tokens.TokenType != PrTokeniser.TK_NUMBER) {
				return;
			}
			Tokens.NextValidToken();
			Tokens.NextValidToken();
			var stream = ReadPrObject() as PrStream;
			if (stream == null || !PdfName.Xref.Equals(stream.GetAsName(PdfName.TYPE))) {
				return;
			}
			var w = stream.GetAsArray(PdfName.W);
			var widths = new[] { w.GetAsNumber(0).IntValue, w.GetAsNumber(1).IntValue, w.GetAsNumber(2).IntValue };
			var size = stream.GetAsNumber(PdfName.Size).IntValue;
			var index = stream.GetAsArray(PdfName.Index);
			var bytes = GetStreamBytes(stream, Tokens.File);
			var p = 0;
			for (var i = 0; i < (index == null ? 1 : index.Size / 2); i++) {
				var first = index == null ? 0 : index.GetAsNumber(i * 2).IntValue;
				var n = index == null ? size : index.GetAsNumber(i * 2 + 1).IntValue;
				for (var k = 0; k < n && p < bytes.Length; k++) {
					var fields = new int[3];
					for (var f = 0; f < 3; f++) {
						fields[f] = f == 0 && widths[0] == 0 ? 1 : 0;
						for (var b = 0; b < widths[f]; b++) {
							fields[f] = (fields[f] << 8) + bytes[p++];
						}
					}
					if (fields[0] == 1) {
						CustomAddXReference(fields[1], first + k, fields[2]);
					} else if (fields[0] == 2) {
						CustomAddXReference(fields[2], first + k, fields[1], null, true);
					}
				}
			}
		}
	}
}

namespace Melsano.Pki {
	using Melsano.Pki.Pades.Valdeza;

	internal static class ITextSharpForkMembers {

		private class ReadPosition {
			public int? Offset, Number, Generation;
		}

		private static readonly ConditionalWeakTable<PdfObject, ReadPosition> readPositions = new ConditionalWeakTable<PdfObject, ReadPosition>();

		private const BindingFlags NonPublic = BindingFlags.Instance | BindingFlags.NonPublic;

		extension(PdfObject obj) {
			/// <summary>Where the object was read from (set by the revision reader).</summary>
			public int? ReadOffset { get => readPositions.GetOrCreateValue(obj).Offset; set => readPositions.GetOrCreateValue(obj).Offset = value; }
			public int? ReadNumber { get => readPositions.GetOrCreateValue(obj).Number; set => readPositions.GetOrCreateValue(obj).Number = value; }
			public int? ReadGeneration { get => readPositions.GetOrCreateValue(obj).Generation; set => readPositions.GetOrCreateValue(obj).Generation = value; }
		}

		extension(PdfReader reader) {
			/// <summary>Offset of the PDF header within the bytes read.</summary>
			public int StartOffset => reader.SafeFile.StartOffset;
		}

		extension(PdfSignatureAppearance appearance) {
			/// <summary>The prepared (and, after Close, signed) document.</summary>
			public ByteBuffer Sigout => (ByteBuffer)typeof(PdfSignatureAppearance).GetProperty("Sigout", NonPublic).GetValue(appearance);

			/// <summary>The byte range as offset/length pairs.</summary>
			public long[] Range => System.Array.ConvertAll((int[])typeof(PdfSignatureAppearance).GetField("_range", NonPublic).GetValue(appearance), i => (long)i);
		}

		extension(ByteBuffer buffer) {
			public MemoryStream Stream => new MemoryStream(buffer.Buffer, 0, buffer.Size, false, true);
		}

		extension(PdfStamper stamper) {
			public PdfStamperImp GetStamperImp() => (PdfStamperImp)typeof(PdfStamper).GetProperty("Stamper", NonPublic).GetValue(stamper);

			/// <summary>When set, the document's XMP metadata is written back unchanged.</summary>
			public void SetImmutableMetadata(bool immutable) {
				if (immutable && stamper.Reader.Metadata != null) {
					stamper.XmpMetadata = stamper.Reader.Metadata;
				}
			}
		}

		extension(PdfStamperImp writer) {
			public void MarkUsed(PdfObject obj) => typeof(PdfStamperImp).GetMethod("MarkUsed", NonPublic, new[] { typeof(PdfObject) }).Invoke(writer, new object[] { obj });
		}
	}
}
