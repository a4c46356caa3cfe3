using System;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;

using Org.BouncyCastle.Asn1;

namespace Melsano.Pki.Asn1
{
	/// <summary>
	/// Utility class for handling ASN.1 data structures (encoding and decoding).
	/// </summary>
	public static class Asn1Util
	{
		/// <summary>
		/// Decodes the DER encoding of an ASN.1 type into an instance of that type.
		/// </summary>
		/// <typeparam name="T">The type to which the content will be decoded. The type must be annotated with <see cref="T:Melsano.Pki.Asn1.Asn1TypeAttribute"/> etc.</typeparam>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static T DecodeAs<T>(byte[] content)
		{
			// T must carry an Asn1TypeAttribute directly; content must hold one complete ASN.1
			// object.
			var asn1Obj = content.ToAsn1Object();
			var decodedValue = decodeDer(asn1Obj, typeof(T));
			return (T)decodedValue;
		}

		/// <summary>
		/// Decodes the DER encoding of an ASN.1 UTF8String into a .NET string.
		/// </summary>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static string DecodeUtf8String(byte[] content)
		{
			var asn1Obj = content.ToAsn1Object();
			var decodedValue = decodeDer(asn1Obj, typeof(string), Asn1PrimitiveTypes.UTF8String);
			return (string)decodedValue;
		}

		/// <summary>
		/// Decodes the DER encoding of an ASN.1 IA5String into a .NET string.
		/// </summary>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static string DecodeIA5String(byte[] content)
		{
			var asn1Obj = content.ToAsn1Object();
			var decodedValue = decodeDer(asn1Obj, typeof(string), Asn1PrimitiveTypes.IA5String);
			return (string)decodedValue;
		}

		/// <summary>
		/// Decodes the DER encoding of an ASN.1 PrintableString into a .NET string.
		/// </summary>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static string DecodePrintableString(byte[] content)
		{
			var asn1Obj = content.ToAsn1Object();
			var decodedValue = decodeDer(asn1Obj, typeof(string), Asn1PrimitiveTypes.PrintableString);
			return (string)decodedValue;
		}

		/// <summary>
		/// Decodes the DER encoding of any ASN.1 string into a .NET string.
		/// </summary>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static string DecodeString(byte[] content)
		{
			// Unlike the typed decoders, this accepts any DerStringBase subtype, whatever its tag.
			var asn1Obj = Asn1Object.FromByteArray(content);

			if (asn1Obj is DerStringBase) {
				return ((DerStringBase)asn1Obj).GetString();
			}

			throw new ArgumentException(string.Format("The given type is not a recognized ASN.1 string type: {0}", asn1Obj.GetType()));
		}

		/// <summary>
		/// Decodes the DER encoding of an ASN.1 INTEGER into an .NET integer.
		/// </summary>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static int DecodeIntegerAsInt32(byte[] content)
		{
			var asn1Obj = content.ToAsn1Object();
			var decodedValue = decodeDer(asn1Obj, typeof(int), Asn1PrimitiveTypes.Integer);
			return (int)decodedValue;
		}

		/// <summary>
		/// Decodes the DER encoding of an ASN.1 INTEGER into an <see cref="T:System.Numerics.BigInteger"/>.
		/// </summary>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static BigInteger DecodeIntegerAsBigInteger(byte[] content)
		{
			var asn1Obj = content.ToAsn1Object();
			var decodedValue = decodeDer(asn1Obj, typeof(BigInteger), Asn1PrimitiveTypes.Integer);
			return (BigInteger)decodedValue;
		}

		/// <summary>
		/// Decodes the DER encoding of an ASN.1 UTCTime into a <see cref="T:System.DateTime"/>.
		/// </summary>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static DateTime DecodeUtcTimeAsDateTime(byte[] content)
		{
			var asn1Obj = content.ToAsn1Object();
			var decodedValue = decodeDer(asn1Obj, typeof(DateTime), Asn1PrimitiveTypes.UTCTime);
			return (DateTime)decodedValue;
		}

		/// <summary>
		/// Decodes the DER encoding of an ASN.1 UTCTime into a <see cref="T:System.DateTimeOffset"/>.
		/// </summary>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static DateTimeOffset DecodeUtcTimeAsDateTimeOffset(byte[] content)
		{
			var asn1Obj = content.ToAsn1Object();
			var decodedValue = decodeDer(asn1Obj, typeof(DateTimeOffset), Asn1PrimitiveTypes.UTCTime);
			return (DateTimeOffset)decodedValue;
		}

		/// <summary>
		/// Decodes the DER encoding of an ASN.1 OCTET STRING into a byte array.
		/// </summary>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static byte[] DecodeOctetString(byte[] content)
		{
			var asn1Obj = content.ToAsn1Object();
			var decodedValue = decodeDer(asn1Obj, typeof(byte[]), Asn1PrimitiveTypes.OctetString);
			return (byte[])decodedValue;
		}

		/// <summary>
		/// Decodes the DER encoding of an ASN.1 OBJECT IDENTIFIER into a .NET string (dot notation).
		/// </summary>
		/// <param name="content">The content to be decoded.</param>
		/// <returns></returns>
		public static string DecodeObjectIdentifier(byte[] content)
		{
			var asn1Obj = content.ToAsn1Object();
			var decodedValue = decodeDer(asn1Obj, typeof(string), Asn1PrimitiveTypes.ObjectIdentifier);
			return (string)decodedValue;
		}

		private static object decodeDer(Asn1Encodable asn1Obj, Type netType)
		{
			// Only attributes declared on the type itself count, because inherit is false; a
			// derived type must repeat the attribute.
			var typeAttr = (Asn1TypeAttribute)netType.GetCustomAttributes(typeof(Asn1TypeAttribute), false).ArrayFirstOrDefault();
			
			if (typeAttr == null) {
				// we expect the type to have an Asn1TypeAttribute
				throw new Exception();
			}

			// whatever the type, if the object is an ASN.1 NULL we just return null
			if (asn1Obj is DerNull) {
				return null;
			}

			if (typeAttr is Asn1SequenceAttribute) {

				// the .NET type should be decorable with Asn1SequenceElementAttribute

				var netObj = Activator.CreateInstance(netType);
				var seq = Asn1Sequence.GetInstance(asn1Obj);

				var properties = getSequenceElementProperties(netType);

				// Elements are matched by position. Elements with no annotated property are
				// skipped, and properties with no element keep their default value.
				int i = 0;
				foreach (Asn1Encodable element in seq) {

					// find which .NET property corresponds to the element with number {index}
					var elementAttr = properties.Keys.Where(k => k.Index == i).FirstOrDefault();

					if (elementAttr != null) {
						var property = properties[elementAttr];
						object propValue;
						if (elementAttr.PrimitiveType == null) {
							propValue = decodeDer(element, property.PropertyType);
						} else {
							propValue = decodeDer(element, property.PropertyType, elementAttr.PrimitiveType.Value);
						}
						property.SetValue(netObj, propValue, null);
					}
					++i;
				}
				return netObj;

			} else if (typeAttr is Asn1SequenceOfAttribute) {

				// the .NET type should be a IList<T>

				var sequenceOfAttr = (Asn1SequenceOfAttribute)typeAttr;
				// Requires a parameterless constructor; the cast fails if the type does not
				// implement IList.
				var netObj = Activator.CreateInstance(netType);
				var seqList = (IList)netObj;
				var seq = Asn1Sequence.GetInstance(asn1Obj);
				foreach (Asn1Encodable element in seq) {
					object item;
					if (sequenceOfAttr.UnderlyingPrimitiveType != null) {
						item = decodeDer(element, sequenceOfAttr.ElementType, sequenceOfAttr.UnderlyingPrimitiveType.Value);
					} else {
						item = decodeDer(element, sequenceOfAttr.ElementType);
					}
					seqList.Add(item);
				}
				return netObj;

			} else if (typeAttr is Asn1ChoiceAttribute) {

				var netObj = Activator.CreateInstance(netType);

				// Throws InvalidCastException if the value is not a tagged object. An unknown tag
				// yields an instance with every property left at its default.
				var tag = (DerTaggedObject)asn1Obj;

				// the .NET type should be decorable with Asn1ChoiceElementAttribute

				var properties = getChoiceElementProperties(netType);

				// find which .NET property corresponds to the tag
				var elementAttr = properties.Keys.Where(k => k.Tag == tag.TagNo).FirstOrDefault();

				if (elementAttr != null) {
					var property = properties[elementAttr];
					object propValue;
					if (elementAttr.PrimitiveType == null) {
						propValue = decodeDer(tag.GetObject(), property.PropertyType);
					} else {
						propValue = decodeDer(tag.GetObject(), property.PropertyType, elementAttr.PrimitiveType.Value);
					}
					property.SetValue(netObj, propValue, null);
				}

				return netObj;
			}

			throw new NotImplementedException();
		}

		/// <summary>
		/// netType is consulted only for UTCTime and Integer; the other cases ignore it.
		/// </summary>
		private static object decodeDer(Asn1Encodable asn1Obj, Type netType, Asn1PrimitiveTypes primitiveType)
		{
			switch (primitiveType) {
			case Asn1PrimitiveTypes.IA5String:
				return DerIA5String.GetInstance(asn1Obj).GetString();
			
			case Asn1PrimitiveTypes.UTF8String:
				return DerUtf8String.GetInstance(asn1Obj).GetString();

			case Asn1PrimitiveTypes.PrintableString:
				return DerPrintableString.GetInstance(asn1Obj).GetString();

			case Asn1PrimitiveTypes.UTCTime:
				var utcTime = DerUtcTime.GetInstance(asn1Obj);
				if (netType == typeof(DateTime)) {
					// Expands the two-digit UTCTime year to a full DateTime.
					return utcTime.ToAdjustedDateTime();
				} else if (netType == typeof(DateTimeOffset)) {
					return utcTime.ToDateTimeOffset();
				} else {
					// we should never get here
					throw new Exception();
				}

			case Asn1PrimitiveTypes.Integer:
				var ai = DerInteger.GetInstance(asn1Obj);
				if (netType == typeof(int)) {
					// Values that do not fit in Int32 need a BigInteger property.
					return ai.Value.IntValue;
				} else if (netType == typeof(BigInteger)) {
					return ai.ToNetBigInteger();
				} else {
					// we should never get here
					throw new Exception();
				}

			case Asn1PrimitiveTypes.OctetString:
				return Asn1OctetString.GetInstance(asn1Obj).GetOctets();

			case Asn1PrimitiveTypes.ObjectIdentifier:
				return DerObjectIdentifier.GetInstance(asn1Obj).Id;

			case Asn1PrimitiveTypes.Raw:
				// Returns the DER bytes of the whole element, including tag and length, so it
				// round-trips with Raw encoding.
				return asn1Obj.GetDerEncoded();
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns the encodable without serializing it, so callers can embed it in larger
		/// structures.
		/// </summary>
		internal static Asn1Encodable Encode(object obj)
		{
			return encodeAsDer(obj);
		}

		/// <summary>
		/// Encodes the object in DER (Distinguished Encoding Rules) format.
		/// </summary>
		/// <param name="obj">The .NET object to be DER-encoded.</param>
		/// <returns></returns>
		public static byte[] DerEncode(object obj)
		{
			// A null obj encodes as DER NULL.
			return encodeAsDer(obj).GetDerEncoded();
		}

		/// <summary>
		/// Encodes the .NET string in DER (Distinguished Encoding Rules) format.
		/// </summary>
		/// <param name="s">The .NET string to be DER-encoded.</param>
		/// <returns></returns>
		public static byte[] DerEncodeUtf8String(string s)
		{
			return encodeAsDer(s, Asn1PrimitiveTypes.UTF8String).GetDerEncoded();
		}

		/// <summary>
		/// Encodes the .NET string in DER (Distinguished Encoding Rules) format.
		/// </summary>
		/// <param name="s">The .NET string to be DER-encoded.</param>
		/// <returns></returns>
		public static byte[] DerEncodeIA5String(string s)
		{
			return encodeAsDer(s, Asn1PrimitiveTypes.IA5String).GetDerEncoded();
		}

		/// <summary>
		/// Encodes the .NET string in DER (Distinguished Encoding Rules) format.
		/// </summary>
		/// <param name="s">The .NET string to be DER-encoded.</param>
		/// <returns></returns>
		public static byte[] DerEncodePrintableString(string s)
		{
			return encodeAsDer(s, Asn1PrimitiveTypes.PrintableString).GetDerEncoded();
		}

		/// <summary>
		/// Encodes the .NET integer in DER (Distinguished Encoding Rules) format.
		/// </summary>
		/// <param name="i">The .NET integer to be DER-encoded.</param>
		/// <returns></returns>
		public static byte[] DerEncodeInteger(int i)
		{
			return encodeAsDer(i, Asn1PrimitiveTypes.Integer).GetDerEncoded();
		}

		/// <summary>
		/// Encodes the .NET <see cref="T:System.Numerics.BigInteger"/> in DER (Distinguished Encoding Rules) format.
		/// </summary>
		/// <param name="i">The .NET integer to be DER-encoded.</param>
		/// <returns></returns>
		public static byte[] DerEncodeInteger(BigInteger i)
		{
			return encodeAsDer(i, Asn1PrimitiveTypes.Integer).GetDerEncoded();
		}

		/// <summary>
		/// Encodes the .NET <see cref="T:System.DateTime"/> in DER (Distinguished Encoding Rules) format.
		/// </summary>
		/// <param name="time">The .NET date-time to be DER-encoded.</param>
		/// <returns></returns>
		public static byte[] DerEncodeUtcTime(DateTime time)
		{
			return encodeAsDer(time, Asn1PrimitiveTypes.UTCTime).GetDerEncoded();
		}

		/// <summary>
		/// Encodes the .NET <see cref="T:System.DateTimeOffset"/> in DER (Distinguished Encoding Rules) format.
		/// </summary>
		/// <param name="time">The .NET date-time to be DER-encoded.</param>
		/// <returns></returns>
		public static byte[] DerEncodeUtcTime(DateTimeOffset time)
		{
			return encodeAsDer(time, Asn1PrimitiveTypes.UTCTime).GetDerEncoded();
		}

		/// <summary>
		/// Encodes the .NET octet string in DER (Distinguished Encoding Rules) format.
		/// </summary>
		/// <param name="octetString">The .NET octet string to be DER-encoded.</param>
		/// <returns></returns>
		public static byte[] DerEncodeOctetString(byte[] octetString)
		{
			return encodeAsDer(octetString, Asn1PrimitiveTypes.OctetString).GetDerEncoded();
		}

		/// <summary>
		/// Encodes the .NET string (dot notation) in DER (Distinguished Encoding Rules) format.
		/// </summary>
		/// <param name="oid">The .NET string representing the OID, in dot notation.</param>
		/// <returns></returns>
		public static byte[] DerEncodeObjectIdentifier(string oid)
		{
			return encodeAsDer(oid, Asn1PrimitiveTypes.ObjectIdentifier).GetDerEncoded();
		}


		private static Asn1Encodable encodeAsDer(object obj)
		{
			if (obj == null) {
				return DerNull.Instance;
			}

			var netType = obj.GetType();

			// get the Asn1TypeAttribute

			var typeAttr = (Asn1TypeAttribute)netType.GetCustomAttributes(typeof(Asn1TypeAttribute), false).ArrayFirstOrDefault();

			if (typeAttr == null) {
				// we need a type attribute
				throw new Exception();
			}

			if (typeAttr is Asn1SequenceAttribute) {

				// the .NET type should be decorable with Asn1SequenceElementAttribute

				var seq = new Asn1EncodableVector();

				var properties = getSequenceElementProperties(netType);
				// The loop runs once per annotated property. For example, indexes 0,1,3 give Count
				// 3, and i = 2 finds no attribute and throws.
				for (int i = 0; i < properties.Count; ++i) {
					var elementAttr = properties.Keys.Where(k => k.Index == i).FirstOrDefault();
					if (elementAttr == null) {
						throw new Exception();
					}
					var property = properties[elementAttr];
					var valueProp = property.GetValue(obj, null);
					Asn1Encodable encodable;
					if (elementAttr.PrimitiveType == null) {
						encodable = encodeAsDer(valueProp);
					} else {
						encodable = encodeAsDer(valueProp, elementAttr.PrimitiveType.Value);
					}
					seq.AddObject(encodable);
				}

				return new DerSequence(seq);

			} else if (typeAttr is Asn1SequenceOfAttribute) {

				// the .NET type should be an IEnumerable<T>

				var sequenceOfAttr = (Asn1SequenceOfAttribute)typeAttr;
				var seq = new Asn1EncodableVector();

				// Enumeration order becomes element order in the encoding.
				foreach (var item in (IEnumerable)obj) {
					Asn1Encodable element;
					if (sequenceOfAttr.UnderlyingPrimitiveType != null) {
						element = encodeAsDer(item, sequenceOfAttr.UnderlyingPrimitiveType.Value);
					} else {
						element = encodeAsDer(item);
					}
					seq.AddObject(element);
				}
				return new DerSequence(seq);
			}

			throw new NotImplementedException();
		}

		private static Asn1Encodable encodeAsDer(object obj, Asn1PrimitiveTypes primitiveType)
		{
			switch (primitiveType) {
			case Asn1PrimitiveTypes.IA5String:
				return new DerIA5String((string)obj);

			case Asn1PrimitiveTypes.UTF8String:
				return new DerUtf8String((string)obj);

			case Asn1PrimitiveTypes.PrintableString:
				return new DerPrintableString((string)obj);

			case Asn1PrimitiveTypes.UTCTime:
				if (obj is DateTime) {
					var dt = (DateTime)obj;
					// Unspecified times are written as they are, i.e. assumed to already be UTC;
					// Local and Utc kinds are converted to UTC.
					return new DerUtcTime(dt.Kind != DateTimeKind.Unspecified ? dt.ToUniversalTime() : dt);
				} else if (obj is DateTimeOffset) {
					return new DerUtcTime(((DateTimeOffset)obj).UtcDateTime);
				} else {
					throw new Exception();
				}

			case Asn1PrimitiveTypes.Integer:
				if (obj is int) {
					return new DerInteger((int)obj);
				} else if (obj is BigInteger) {
					return new DerInteger(((BigInteger)obj).ToBCBigInteger());
				} else {
					throw new Exception();
				}

			case Asn1PrimitiveTypes.OctetString:
				return new DerOctetString((byte[])obj);

			case Asn1PrimitiveTypes.ObjectIdentifier:
				return new DerObjectIdentifier((string)obj);

			case Asn1PrimitiveTypes.Raw:
				// The bytes must parse as exactly one ASN.1 object; this is the counterpart of Raw
				// decoding.
				return Asn1Object.FromByteArray((byte[])obj);
			}

			throw new NotSupportedException();
		}



		/// <summary>
		/// Only public properties are scanned. Each attribute instance is a separate key, so
		/// duplicate indexes do not collide here.
		/// </summary>
		private static Dictionary<Asn1SequenceElementAttribute, PropertyInfo> getSequenceElementProperties(Type type)
		{
			var properties = new Dictionary<Asn1SequenceElementAttribute, PropertyInfo>();

			foreach (var property in type.GetProperties()) {
				var attr = (Asn1SequenceElementAttribute)property.GetCustomAttributes(typeof(Asn1SequenceElementAttribute), true).ArrayFirstOrDefault();
				if (attr != null) {
					properties.Add(attr, property);
				}
			}

			return properties;
		}

		/// <summary>
		/// Same as getSequenceElementProperties, but collects CHOICE tags.
		/// </summary>
		private static Dictionary<Asn1ChoiceElementAttribute, PropertyInfo> getChoiceElementProperties(Type type)
		{
			var properties = new Dictionary<Asn1ChoiceElementAttribute, PropertyInfo>();

			foreach (var property in type.GetProperties()) {
				var attr = (Asn1ChoiceElementAttribute)property.GetCustomAttributes(typeof(Asn1ChoiceElementAttribute), true).ArrayFirstOrDefault();
				if (attr != null) {
					properties.Add(attr, property);
				}
			}

			return properties;
		}


	}

}
