/*
 * Models a compressed object as an ASN.1 value with five ordered elements: an IA5String marker
 * equal to BcStrings.PkiCompressedObject, an integer version, the compressed bytes as an octet
 * string, a sequence of stored parts, and the original digest as an octet string. Instances are
 * built either from raw field values or by parsing a decoded sequence through GetInstance.
 * ToAsn1Object writes the same five elements back in the same order, so parsing and encoding
 * mirror each other.
 */
using ArgumentException = System.ArgumentException;
using ArgumentNullException = System.ArgumentNullException;
using Asn1Encodable = Org.BouncyCastle.Asn1.Asn1Encodable;
using Asn1Object = Org.BouncyCastle.Asn1.Asn1Object;
using Asn1OctetString = Org.BouncyCastle.Asn1.Asn1OctetString;
using Asn1Sequence = Org.BouncyCastle.Asn1.Asn1Sequence;
using DerIA5String = Org.BouncyCastle.Asn1.DerIA5String;
using DerInteger = Org.BouncyCastle.Asn1.DerInteger;
using DerOctetString = Org.BouncyCastle.Asn1.DerOctetString;
using DerSequence = Org.BouncyCastle.Asn1.DerSequence;
using Enumerable = System.Linq.Enumerable;
using Exception = System.Exception;
using IEnumerable = System.Collections.Generic.IEnumerable<Melsano.Pki.Asn1.PkiCompressedObjectStoredPart>;
using I = System.Int32;
using List = System.Collections.Generic.List<Melsano.Pki.Asn1.PkiCompressedObjectStoredPart>;
namespace Melsano.Pki.Asn1
{
    using static Strings;

    /// <summary>
    /// The ASN.1 PkiCompressedObjectV1 type is the default compressed object type for merged
    /// signatures.
    /// </summary>
internal class PkiCompressedObjectV1 : Asn1Encodable
{
    /// <summary>
    /// Parsing accepts only version 1, and ToAsn1Object writes the literal 1, so the two must
    /// change together.
    /// </summary>
    public const I VersionNumber = 1;

    private byte[] _CompressedObject;

    private List _StoredParts;

    private byte[] _OriginalDigest;

    public PkiCompressedObjectV1(byte[] compressedObject, IEnumerable storedParts, byte[] originalDigest)
    {
        this.SetCompressedObject(compressedObject);
        // Enumerable.ToList copies the items into a new list, so later changes to the caller's
        // sequence do not reach StoredParts, and a null storedParts throws ArgumentNullException
        // from LINQ.
        SetStoredParts( Enumerable.ToList( storedParts ) );
        SetOriginalDigest(originalDigest);
    }
    
    public PkiCompressedObjectV1(Asn1Sequence sequence)
    {
        if (sequence == null) throw new ArgumentNullException("sequence");

        // Anything but exactly five elements is rejected before any cast. The casts below throw
        // InvalidCastException when an element has the wrong ASN.1 type, and a wrong marker or
        // version raises a plain Exception.
        if (sequence.Count != 5) throw new ArgumentException("Invalid count: " + sequence.Count, "sequence");
        if (((DerIA5String)sequence[0]).GetString() != BcStrings.PkiCompressedObject) throw new Exception();
        if (((DerInteger)sequence[1]).Value.IntValue != VersionNumber) throw new Exception();

        this.SetCompressedObject(((Asn1OctetString)sequence[2]).GetOctets());
        // The list must exist before the loop, because each parsed part is appended through the
        // StoredParts getter.
        this.SetStoredParts( new List() );
        foreach (object item in (Asn1Sequence)sequence[3])
        {
            StoredParts.Add(PkiCompressedObjectStoredPart.GetInstance(item));
        }
        this.SetOriginalDigest(((Asn1OctetString)sequence[4]).GetOctets());
    }

    public static PkiCompressedObjectV1 GetInstance(object obj)
    {
        // Null passes through as null, and an existing instance is returned as is, not copied.
        if (obj == null || obj is PkiCompressedObjectV1)
        {
            return (PkiCompressedObjectV1)obj;
        }

        if (obj is Asn1Sequence)
        {
            return new PkiCompressedObjectV1((Asn1Sequence)obj);
        }

        throw new ArgumentException("Invalid object type: " + obj.GetType().FullName, "obj");
    }

    public byte[] CompressedObject
    {
        get { return _CompressedObject; }
    }

    private void SetCompressedObject(byte[] value)
    {
        _CompressedObject = value;
    }

    /// <summary>
    /// Returns the live list, so callers that add or remove parts change what ToAsn1Object encodes.
    /// </summary>
    public List StoredParts
    {
        get { return _StoredParts; }
    }

    private void SetStoredParts(List value)
    {
        _StoredParts = value;
    }

    public byte[] OriginalDigest
    {
        get { return _OriginalDigest; }
    }

    private void SetOriginalDigest(byte[] value)
    {
        _OriginalDigest = value;
    }

    public override Asn1Object ToAsn1Object()
    {
        // Each stored part is converted and wrapped in a nested sequence in list order, and an
        // empty list yields an empty sequence.
        return new DerSequence(
            new DerIA5String( BcStrings.PkiCompressedObject ),
            new DerInteger(1),
            new DerOctetString(this.CompressedObject),
            new DerSequence(Enumerable.ToArray(Enumerable.Select(this.StoredParts, item => item.ToAsn1Object()))),
            new DerOctetString(this.OriginalDigest));
    }
}
}
