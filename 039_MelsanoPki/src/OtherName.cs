/*
 * Parses an OtherName from an ASN.1 sequence whose first element is an object identifier and whose
 * second is a tagged value. The value is kept both as an ASN.1 object and as its DER bytes.
 * Instances are built through GetInstance, and the typed accessors return null when the value has
 * another ASN.1 type.
 */
using Org.BouncyCastle.Asn1;
using System;

namespace Melsano.Pki
{
    /// <summary>
    /// Class representing the OtherName sequence into a SubjectAlternativeName X509 extension
    /// </summary>
    public class OtherName
    {
        private string _TypeId;
        private Byte[] _ValueEncoded;
        private Asn1Encodable _ValueAsn1;

        private OtherName(Asn1Encodable obj)
        {

            Asn1Sequence seq = Asn1Sequence.GetInstance(obj);
            SetTypeId(DerObjectIdentifier.GetInstance(seq[0]).Id);
            // GetObject unwraps the tag, so the stored value is the inner object, not the tagged
            // wrapper.
            SetValueAsn1(Asn1TaggedObject.GetInstance(seq[1]).GetObject());
            // Must run after SetValueAsn1, since it encodes that inner object; the tag is not part
            // of these bytes.
            SetValueEncoded(ValueAsn1.GetDerEncoded());


        }

        /// <summary>
        /// Gets the Type-id field of a OtherName
        /// </summary>
        public string TypeId => _TypeId;

        private void SetTypeId(string strTypeId)
        {
            _TypeId = strTypeId;
        }

        /// <summary>
        /// Gets the Value field of a OtherName as encoded bytes
        /// </summary>
        public Byte[] ValueEncoded => _ValueEncoded;

        private void SetValueEncoded(Byte[] arrValue)
        {
            _ValueEncoded = arrValue;
        }

        internal Asn1Encodable ValueAsn1 => _ValueAsn1;

        private void SetValueAsn1(Asn1Encodable valueAsn1)
        {
            _ValueAsn1 = valueAsn1;
        }

        internal byte[] ValueAsOctetsString
        {
            get
            {
                // Yields null for any other value type, so callers must check before use.
                if (ValueAsn1 is Asn1OctetString)
                {
                    return ((Asn1OctetString)ValueAsn1).GetOctets();
                }

                return null;
            }
        }

        internal byte[] ValuesAsPrintableString()
        {
            // Like the octet accessor, this returns null unless the value is a printable string.
            if (ValueAsn1 is DerPrintableString)
            {
                return ((DerPrintableString)ValueAsn1).GetOctets();
            }

            return null;
        }

        internal static OtherName GetInstance(Asn1Encodable obj)
        {
            return new OtherName(obj);
        }
    }
}
