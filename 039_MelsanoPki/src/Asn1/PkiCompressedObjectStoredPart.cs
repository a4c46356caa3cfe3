/*
 * Holds one stored part as an index byte array and a list of integer offsets. It maps to and from
 * an ASN.1 SEQUENCE of an OCTET STRING followed by a SEQUENCE of INTEGERs. GetInstance passes null
 * and existing instances through and parses sequences. ToAsn1Object writes the same two-element
 * layout that the sequence constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;

namespace Melsano.Pki.Asn1
{
	internal class PkiCompressedObjectStoredPart : Asn1Encodable
	{
		public PkiCompressedObjectStoredPart(byte[] index, IEnumerable<int> offsets)
		{
			Index = index;
			// ToList makes a new list, so later changes to the caller's enumerable do not reach
			// Offsets.
			Offsets = offsets.ToList();
		}

		public PkiCompressedObjectStoredPart(Asn1Sequence sequence)
		{
			if (sequence == null) {
				throw new ArgumentNullException(t.A(1625960538));
			}

			if (sequence.Count != 2) {
				throw new ArgumentException(t.A(1626050718) + sequence.Count, t.A(1625960865));
			}

			// The elements are cast directly, so a wrong element type throws InvalidCastException.
			Index = ((Asn1OctetString)(sequence[0])).GetOctets();
			Offsets = new List<int>();
			foreach (var o in (Asn1Sequence)(sequence[1])) {
				Offsets.Add(((DerInteger)(o)).Value.IntValue);
			}
		}

		public static PkiCompressedObjectStoredPart GetInstance(object obj)
		{
			if (obj == null) {
				return null;
			}

			if (obj is PkiCompressedObjectStoredPart) {
				return (PkiCompressedObjectStoredPart)obj;
			}

			if (obj is Asn1Sequence) {
				return new PkiCompressedObjectStoredPart((Asn1Sequence)obj);
			}

			throw new ArgumentException(t.A(1626052307) + obj.GetType().FullName, t.A(1625960876));
		}

		public byte[] Index { get; private set; }

		public List<int> Offsets { get; set; }

		/// <summary>
		/// Return an ASN.1 primitive representation of this object.
		/// </summary>
		/// <returns>The ASN.1 object that can be encoded using DER.</returns>
		public override Asn1Object ToAsn1Object()
		{
			return new DerSequence(new Asn1Encodable[] {
				new DerOctetString(Index),
				new DerSequence(Offsets.Select(o => new DerInteger(o)).ToArray())
			});
		}
	}
}
