using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Pki.Asn1;
using Melsano.Pki.Stores;
using BC = Org.BouncyCastle;

namespace Melsano.Pki.Cades
{
	/// <summary>
	/// This class is the core of the CAdES signature compression process.
	/// </summary>
	internal class CadesCompressionProcess
	{
		/// <summary>
		/// The index in the catalog for the encapsulated content.
		/// </summary>
		public static readonly byte[] EncapsulatedContentIndex =
			Enumerable.Repeat<byte>(0, 32).ToArray();

		/// <summary>
		/// Catalog with the compressed objects.
		/// </summary>
		private ISimpleStore store;

		/// <summary>
		/// Whether the encapsulated content should be compressed in this process.
		/// </summary>
		private bool compressEncapsulatedContent;

		/// <summary>
		/// The encoded signature received.
		/// </summary>
		private byte[] cmsEncoded;

		/// <summary>
		/// The encoded signature resulting from this compression process.
		/// </summary>
		private byte[] compressedCms;

		/// <summary>
		/// The encapsulated data of the signature.
		/// </summary>
		private byte[] encapsulatedContent;

		/// <summary>
		/// A cache in memory for all stored objects (since we are replacing objects as they are visited).
		/// </summary>
		private Dictionary<byte[], byte[]> storedObjects;

		/// <summary>
		/// Create a new object for handling the compression of a CAdES signature.
		/// </summary>
		/// <param name="cmsEncoded">The CMS/CAdES signature to be compressed.</param>
		/// <param name="store">The compressed object storage repository where newly archived objects for compression should be put.</param>
		/// <param name="compressEncapsulatedContent"><c>true</c> if the encapsulated content of the signature should be compressed, otherwise <c>false</c>.</param>
		public CadesCompressionProcess(byte[] cmsEncoded, ISimpleStore store, bool compressEncapsulatedContent)
		{
			// The given store is wrapped rather than used directly; every write in Run goes
			// through this wrapper.
			this.cmsEncoded = cmsEncoded;
			this.store = new SimpleStoreWrapper(store, true, false, false);
			this.compressEncapsulatedContent = compressEncapsulatedContent;
			// This cache holds every object found while walking the signature, keyed by the
			// SHA-256 of its bytes. It also holds the encapsulated content under the all-zero
			// index.
			this.storedObjects = new Dictionary<byte[], byte[]>();
		}


		/// <summary>
		/// Gets the encapsulated content.
		/// </summary>
		public byte[] EncapsulatedContent
		{
			get { return encapsulatedContent; }
			private set { encapsulatedContent = value; }
		}

		/// <summary>
		/// Gets the resulting compressed signature.
		/// </summary>
		public byte[] CompressedSignature
		{
			get { return compressedCms; }
			private set { compressedCms = value; }
		}

		/// <summary>
		/// Execute the compression process.
		/// </summary>
		public void Run()
		{
			// Only the top-level object is parsed strictly. Nested timestamps are parsed
			// leniently, so a malformed one is skipped instead of failing the run.
			var asn1 = BC.Asn1.Asn1Object.FromByteArray(cmsEncoded);
			processContentInfo(asn1, true);
			List<PkiCompressedObjectStoredPart> storedParts;
			// Replacement has to wait until the whole tree is walked. The cache must be complete
			// before any bytes are removed.
			var compressed = compressObject(cmsEncoded, out storedParts);
			// Each pass of compressObject records offsets in the buffer left by the passes before
			// it. Restoring must therefore undo the passes last-first.
			storedParts.Reverse();

			//just to ensure the compressed result is ok
			var decompressed = CadesSignatureCompression.DecompressObject(
				compressed,
				storedParts,
				new StoreWrapperForDictionary(storedObjects),
				this.EncapsulatedContent);
			// This is a round trip against the in-memory cache. Nothing reaches the caller's store
			// unless the restored bytes equal the input exactly.
			if (!decompressed.ByteArraySequenceEqual(this.cmsEncoded))
			{
				throw new Exception("Compressed CMS is different from original");
			}

			// The SHA-256 of the full original signature travels with the compressed form, so a
			// restore can be checked against it.
			var obj = new PkiCompressedObjectV1(
				compressed,
				storedParts,
				DigestAlgorithm.SHA256.ComputeHash(this.cmsEncoded));

			CompressedSignature = obj.GetEncoded();

			//putting everyone in the provided catalog
			foreach (var objId in this.storedObjects.Keys)
			{
				// The encapsulated content stays with the signature object and is never written to
				// the shared store.
				if (objId.ByteArraySequenceEqual(EncapsulatedContentIndex))
					continue;
				// Objects already in the store are not written again. Their key is the hash of
				// their bytes, so the content is the same.
				if (store.Get(objId) != null)
					continue;
				store.Put(objId, this.storedObjects[objId]);
			}
		}

		/// <summary>
		/// Utility static class for byte array indexof search
		/// </summary>
		static class ByteArrayIndexOfUtil
		{
			/// <summary>
			/// Search the pattern within the byte array
			/// </summary>
			/// <param name="ByteArray">The byte array to search for the pattern</param>
			/// <param name="Pattern">The pattern to search</param>
			/// <param name="Index">The start index to search within the byte array</param>
			/// <returns>-1 when nothing found else index on byte array</returns>
			/// <exception cref="ArgumentNullException">ByteArray null</exception>
			/// <exception cref="ArgumentNullException">Pattern null</exception>
			/// <exception cref="ArgumentOutOfRangeException">Index less than zero</exception>
			public static int IndexOf(byte[] ByteArray, byte[] Pattern, int Index = 0)
			{
				/* exceptions */
				if (ByteArray == null)
					throw new ArgumentNullException();
				if (Pattern == null)
					throw new ArgumentNullException();
				if (Index < 0)
					throw new ArgumentOutOfRangeException();

				/* catches */
				int Length = ByteArray.Length - Pattern.Length;
				// Empty inputs, and patterns longer than the array, report no match.
				if (ByteArray.Length < 1 || Pattern.Length < 1 || Pattern.Length > ByteArray.Length)
					return -1;

				/* search loop */
				for (int i = Index; i <= Length; i++)
					if (IsMatch(ByteArray, i, Pattern))
						return i;

				/* return not found */
				return -1;
			}

			/// <summary>
			/// Check the the byte array has a match on the index
			/// </summary>
			/// <param name="ByteArray">The byte array to be used for comparison</param>
			/// <param name="Index">The staring index in the byte array to check</param>
			/// <param name="Pattern">The byte array to match</param>
			/// <returns>True when pattern found on index specified else false</returns>
			private static bool IsMatch(byte[] ByteArray, int Index, byte[] Pattern)
			{
				/* catches */
				int Length = Pattern.Length;
				// This guards the tail: a match that would run past the end of the array is
				// rejected.
				if (Length > ByteArray.Length - Index)
					return false;

				/* search loop */
				for (int i = 0; i < Length; i++)
				{
					if (ByteArray[Index + i] != Pattern[i])
					{
						return false;
					}
				}

				/* return match */
				return true;
			}
		}

		/// <summary>
		/// A read-only store backed by the in-memory object cache.
		/// </summary>
		private sealed class StoreWrapperForDictionary : ISimpleStore
		{
			private Dictionary<byte[], byte[]> dictionary;

			public StoreWrapperForDictionary(Dictionary<byte[], byte[]> dictionary)
			{
				this.dictionary = dictionary;
			}

			/// <summary>
			/// This is read-only. It only serves lookups from the cache during the verification
			/// round trip in Run.
			/// </summary>
			public byte[] Get(byte[] key)
			{
				return this.dictionary[key];
			}

			public void Put(byte[] key, byte[] value)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Each cached object is cut out of the running buffer in turn, recording where each cut
		/// happened.
		/// </summary>
		private byte[] compressObject(byte[] data, out List<PkiCompressedObjectStoredPart> storedParts)
		{
			byte[] result = data;
			storedParts = new List<PkiCompressedObjectStoredPart>();
			// Each pass works on the previous pass's output, so recorded offsets depend on the
			// cache's enumeration order.
			foreach (var kvp in this.storedObjects)
			{
				//rewriting the data
				var indexes = new List<int>();
				var newBytes = new byte[result.Length];
				int newByteArrayIndex = 0;
				int i = 0;
				while (i < result.Length)
				{
					// Searching resumes after the last removed occurrence, so matches never
					// overlap.
					var start = ByteArrayIndexOfUtil.IndexOf(result, kvp.Value, i);
					int originalCopySize;
					int shift;
					if (start >= 0)
					{
						indexes.Add(start);
						// Example: with i = 0, a 3-byte value and a match at 4, four bytes are
						// copied and i moves to 7. The offset recorded is 4, which is the position
						// in this pass's input buffer.
						originalCopySize = start - i;
						shift = originalCopySize + kvp.Value.Length;
					}
					else
					{
						// With no further match, the rest of the buffer is copied unchanged and
						// the loop ends.
						originalCopySize = result.Length - i;
						shift = originalCopySize;
					}
					Array.Copy(result, i, newBytes, newByteArrayIndex, originalCopySize);
					newByteArrayIndex += originalCopySize;
					i += shift;
				}
				// An object that never occurs in the buffer gets no stored part, so a restore
				// never asks for it.
				if (indexes.Count > 0)
				{
					storedParts.Add(new PkiCompressedObjectStoredPart(kvp.Key, indexes));
				}
				// This trims newBytes, which was sized for the no-match case, to the bytes
				// actually written.
				result = new byte[newByteArrayIndex];
				Array.Copy(newBytes, result, newByteArrayIndex);
			}

			// General compression is applied only after all known objects are removed.
			result = PkiUtil.Compress(result);

			return result;
		}

		/// <summary>
		/// Parse an ASN.1 encodable object searching for a <c>SignedData</c> object.
		/// </summary>
		/// <param name="asn1">The object to be processed.</param>
		/// <param name="strict">Indicate whether the process should fail if the object is not a valid <c>SignedData</c> (or tagged <c>SignedData</c>).</param>
		/// <exception cref="System.Exception">
		/// Thrown when <c>strict</c> is <c>true</c> and the input object is not a valid SignedData object.
		/// </exception>
		private void processContentInfo(BC.Asn1.Asn1Encodable asn1, bool strict)
		{
			BC.Asn1.Cms.ContentInfo id;
			try
			{
				id = BC.Asn1.Cms.ContentInfo.GetInstance(asn1);
			}
			catch (Exception ex)
			{
				// not a CMS? i don't care.
				if (!strict)
				{
					Logger.Info(ex, "Optional part was not parseable as ContentInfo.");
					return;
				}
				throw;
			}

			// The content type is enforced only when strict. In lenient mode any parseable
			// ContentInfo goes on to the SignedData attempt below.
			if (CmsContentType.GetInstanceByOid(id.ContentType.Id) != CmsContentType.SignedData && strict)
			{
				throw new Exception("Not a SignedData!");
			}

			BC.Asn1.Cms.SignedData sd;
			try
			{
				sd = BC.Asn1.Cms.SignedData.GetInstance(id.Content);
			}
			catch (Exception ex)
			{
				// i don't care
				if (!strict)
				{
					Logger.Info(ex, "Optional part not valid SignedData.");
					return;
				}
				throw;
			}

			// The encapsulated content is taken only from the outer signature, never from
			// timestamp tokens.
			if (strict && this.compressEncapsulatedContent && sd.EncapContentInfo.Content != null)
			{
				//storing the encapsulated data inside the signature object
				//(not directly on the store)
				this.EncapsulatedContent = ((BC.Asn1.DerOctetString)sd.EncapContentInfo.Content).GetOctets();
				this.storedObjects[EncapsulatedContentIndex] = this.EncapsulatedContent;
			}

			// Certificates and CRLs in SignedData are registered whole, each as one replaceable
			// object.
			processSet(sd.Certificates, registerObject);
			processSet(sd.CRLs, registerObject);
			foreach (BC.Asn1.Asn1Encodable obj in sd.SignerInfos)
				processSignerInfo(obj);
		}

		/// <summary>
		/// Parse an ASN.1 encodable object searching for a <c>SignerInfo</c> object.
		/// </summary>
		/// <param name="asn1">The object to be processed.</param>
		private void processSignerInfo(BC.Asn1.Asn1Encodable asn1)
		{
			var si = BC.Asn1.Cms.SignerInfo.GetInstance(asn1);
			if (si.UnauthenticatedAttributes == null)
				return;
			foreach (var obj in si.UnauthenticatedAttributes)
			{
				var attr = BC.Asn1.Cms.Attribute.GetInstance(obj);
				var attrType = attr.AttrType.Id;
				// Other unsigned attributes are left inline and compressed only by the general
				// pass.
				if (attrType == Oids.CertificateValuesAttribute)
					processSet(attr.AttrValues, processCertificateValues);
				else if (attrType == Oids.RevocationValuesAttribute)
					processSet(attr.AttrValues, processRevocationValues);
				else if (attrType == Oids.SignatureTimestampAttribute
					|| attrType == Oids.CadesCTimestampAttribute
					|| attrType == Oids.ArchiveTimestamp)
					processSet(attr.AttrValues, processTimestamp);
			}
		}

		/// <summary>
		/// Parse an ASN.1 encodable object searching for a <c>CertificateValues</c> object.
		/// </summary>
		/// <param name="asn1">The object to be processed.</param>
		private void processCertificateValues(BC.Asn1.Asn1Encodable asn1)
		{
			var cv = BC.Asn1.Asn1Sequence.GetInstance(asn1);
			processSequence(cv, registerObject);
		}

		/// <summary>
		/// Parse an ASN.1 encodable object searching for a <c>RevocationValues</c> object.
		/// </summary>
		/// <param name="asn1">The object to be processed.</param>
		private void processRevocationValues(BC.Asn1.Asn1Encodable asn1)
		{
			// OCSP responses and CRLs in the revocation values are both registered.
			var rv = RevocationValuesCades221.GetInstance(asn1);
			processSequence(rv.CrlVals, registerObject);
			processSequence(rv.OcspVals, registerObject);
		}

		/// <summary>
		/// Parse an ASN.1 encodable object searching for a timestamp object.
		/// </summary>
		/// <param name="asn1">The object to be processed.</param>
		private void processTimestamp(BC.Asn1.Asn1Encodable asn1)
		{
			processContentInfo(asn1, false);
		}

		/// <summary>
		/// Parse an ASN.1 encodable object belonging to a <c>Set</c> object.
		/// </summary>
		/// <param name="asn1">The object to be processed.</param>
		private void processSet(BC.Asn1.Asn1Set asn1, Action<BC.Asn1.Asn1Encodable> action)
		{
			if (asn1 != null)
				foreach (BC.Asn1.Asn1Encodable obj in asn1)
					action(obj);
		}

		/// <summary>
		/// Parse an ASN.1 encodable object belonging to a <c>Sequence</c> object.
		/// </summary>
		/// <param name="asn1">The object to be processed.</param>
		private void processSequence(BC.Asn1.Asn1Sequence asn1, Action<BC.Asn1.Asn1Encodable> action)
		{
			if (asn1 != null)
				foreach (BC.Asn1.Asn1Encodable obj in asn1)
					action(obj);
		}

		private void registerObject(BC.Asn1.Asn1Encodable enc)
		{
			// Both the encoding as read and the DER re-encoding are registered. Whichever form
			// actually appears in the signature bytes can then be matched and removed.
			var der = enc.GetEncoded();
			var bc = enc.GetDerEncoded();
			// The key is the SHA-256 of the exact bytes, so identical objects across signatures
			// share one store entry.
			var derH = DigestAlgorithm.SHA256.ComputeHash(der);
			if (!this.storedObjects.ContainsKey(derH))
			{
				this.storedObjects[derH] = der;
			}
			// The second form is added only when it differs, so DER-encoded input yields a single
			// entry.
			if (bc != null && !bc.ByteArraySequenceEqual(der))
			{
				var bcH = DigestAlgorithm.SHA256.ComputeHash(bc);
				if (!this.storedObjects.ContainsKey(bcH))
				{
					this.storedObjects[bcH] = bc;
				}
			}
		}
	}
}
