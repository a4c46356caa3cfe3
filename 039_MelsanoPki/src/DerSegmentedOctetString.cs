using BC = Org.BouncyCastle;

namespace Melsano.Pki {
    /// <summary>
    /// So we can perform a binary search on a segment-only DerOctetString. This
    /// is only allowed because we do not persist this object to any stream or buffer.</summary>
    internal class DerSegmentedOctetString : BC.Asn1.DerOctetString {
        private readonly int offset;
        private readonly int length;
        
		public DerSegmentedOctetString(
				byte[] content,
				int offset,
				int length
			)
			: base(content) {
			this.offset = offset;
			this.length = length;
        }
        
		/// <summary>
		/// Writes only the bytes from offset for length, not the whole array given to the base.
		/// </summary>
		internal override void Encode(
				BC.Asn1.DerOutputStream output
			) {
			output.WriteEncoded(BC.Asn1.Asn1Tags.OctetString, str, this.offset, this.length);
        } 
    }
}
