/*
 * ASN.1 value kinds selectable for encoding, numbered from 0 in declaration order.
 */
namespace Melsano.Pki.Asn1 {
	public enum Asn1PrimitiveTypes {
		IA5String,
		UTF8String,
		UTCTime,
		Integer,
		OctetString,
		ObjectIdentifier,
		Raw,
		PrintableString
	}
}
