using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BC = Org.BouncyCastle;
using Melsano.Pki.Asn1;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Cades
{
	/// <summary>
	/// A class for editing CAdES signatures.
	/// </summary>
	/// <remarks>
	/// This class may not be suitable for high-volume signing environments,
	/// since it requires parsing the entire signature.
	/// </remarks>
	public class CadesSignatureEditor
	{
		// the signature being edited
		CadesSignature _signature;
		// the asn1 encodable object that contains the signature
		BC.Asn1.Cms.ContentInfo _encodableSignature;
		// the original stream, in case the signature is detached
		Stream _stream = null;

		/// <summary>
		/// Constructor for internal usage.
		/// </summary>
		/// <param name="signature">The signature</param>
		private CadesSignatureEditor(CadesSignature signature)
		{
			// set the signature instance
			_setSignature(signature);
			// and set the asn1 encodable object
			_encodableSignature = BC.Asn1.Cms.ContentInfo.GetInstance(signature.Asn1Encodable.ToAsn1Object());

			// A detached signature keeps its external data stream, so the data can be attached
			// again after every re-parse.
			if (!_signature.HasEncapsulatedContent)
			{
				_stream = signature.GetExternalData();
			}
		}

		/// <summary>
		/// Gets the signature being edited.
		/// </summary>
		public CadesSignature Signature
		{
			get { return _signature; }
		}


		// sets the signature and the raw signature data
		private void _setSignature(CadesSignature signature)
		{
			this._signature = signature;
		}

		// static factory methods - overloads

		/// <summary>
		/// Opens a signature from its encoded value.
		/// </summary>
		/// <param name="content">The signature's encoded value</param>
		/// <returns>An editor over a parsed <see cref="CadesSignature"/></returns>
		public static CadesSignatureEditor Open(byte[] content)
		{
			return new CadesSignatureEditor(CadesSignature.Open(content));
		}

		/// <summary>
		/// Opens a signature from a <see cref="Stream"/>.
		/// </summary>
		/// <param name="stream">A <see cref="Stream"/> from which the signature can be read</param>
		/// <returns>An editor over a parsed <see cref="CadesSignature"/></returns>
		public static CadesSignatureEditor Open(Stream stream)
		{
			return new CadesSignatureEditor(CadesSignature.Open(stream));
		}

		/// <summary>
		/// Opens a signature from a file.
		/// </summary>
		/// <param name="path">The path of the file that contains the signature to be opened</param>
		/// <returns>An editor over a parsed <see cref="CadesSignature"/></returns>
		public static CadesSignatureEditor Open(string path)
		{
			return new CadesSignatureEditor(CadesSignature.Open(path));
		}

		/// <summary>
		/// Opens an in-memory signature.
		/// </summary>
		/// <param name="signature">The signature</param>
		/// <returns>An editor over a parsed <see cref="CadesSignature"/></returns>
		public static CadesSignatureEditor Open(CadesSignature signature)
		{
			return new CadesSignatureEditor(signature);
		}


		/// <summary>
		/// Gets the signature in its current state.
		/// </summary>
		/// <returns>A <see cref="CadesSignature"/> based on the current state of the signature being edited</returns>
		public CadesSignature GetSignature()
		{
			// This parses a fresh object from the current encoding, so later edits do not change
			// what it returns.
			return CadesSignature.Open(this._encodableSignature.GetEncoded());
		}

		/// <summary>
		/// Writes the signature to a stream.
		/// </summary>
		/// <param name="stream">The stream to write to</param>
		public void GetSignature(Stream stream)
		{
			this._encodableSignature.ToAsn1Object().EncodeTo(stream, BC.Asn1.Asn1Encodable.Der);
		}

		/// <summary>
		/// Gets the encoded value of the signature in its current state.
		/// </summary>
		/// <returns>The encoded signature</returns>
		public byte[] GetSignatureEncoded()
		{
			return this._encodableSignature.GetEncoded();
		}

		// gets the asn.1 structure of the signature in its current state
		internal BC.Asn1.Asn1Encodable GetSignatureAsn1()
		{
			return this._encodableSignature;
		}


		#region Removal of attributes from the signature

		/// <summary>
		/// Removes all CRLs embedded in the signature.
		/// </summary>
		/// <returns>The list of removed CRLs, or null if the signature contains no CRLs</returns>
		public List<Crl> RemoveCrls()
		{
			var signedData = this.Signature.Asn1Encodable.GetSignedData();

			// check if the signature has CRLs
			if (signedData.Crls == null || signedData.Crls.Count < 1)
			{
				// Null, not an empty list, means the signature had no CRLs.
				return null;
			}

			// decode the CRLs
			var removedCrls = new List<Crl>();
			foreach (BC.Asn1.Asn1Object asn1 in signedData.Crls)
			{
				try
				{
					Crl crl = Crl.GetInstance(asn1);
					// Duplicates are skipped in the returned list. All CRLs are removed from the
					// signature regardless.
					if (!removedCrls.Contains(crl))
						removedCrls.Add(crl);
				}
				catch (Exception ex)
				{
					throw new Exception(t.A(1625966704), ex);
				}
			}

			var signedContent = new BC.Asn1.Cms.SignedData(signedData.DigestAlgorithms, signedData.EncapContentInfo,
				signedData.Certificates, null, signedData.SignerInfos);

			// update the content info
			this.updateContentInfo(signedContent);

			return removedCrls;
		}

		/// <summary>
		/// Removes the unsigned Revocation Values attribute from the specified signer info.
		/// </summary>
		/// <param name="signer">The signer info</param>
		/// <returns>The list of CRLs removed from the Revocation Values attribute</returns>
		public List<Crl> RemoveRevocationValues(CadesSignerInfo signer)
		{
			var removedCrls = new List<Crl>();

			var contentInfo = BC.Asn1.Cms.SignedData.GetInstance(this._encodableSignature.Content);

			int signerIndex = this.getSignerInfoIndex(signer);
			var si = BC.Asn1.Cms.SignerInfo.GetInstance(contentInfo.SignerInfos[signerIndex]);

			// add the unsigned attributes
			var unsigned = new BC.Asn1.Asn1EncodableVector();

			foreach (BC.Asn1.Asn1Encodable unsignedAttr in si.UnauthenticatedAttributes ?? BC.Asn1.DerSet.Empty)
			{
				// decode the attribute
				BC.Asn1.Cms.Attribute attr = BC.Asn1.Cms.Attribute.GetInstance(unsignedAttr);

				// The revocation values attribute is not dropped. It is rebuilt with only its OCSP
				// values, and its CRLs are returned.
				if (attr.AttrType.Id == Oids.RevocationValuesAttribute)
				{
					// decode the attribute
					var revocationValues = RevocationValuesCades221.GetInstance(attr.AttrValues[0]);

					// put the CRLs in the collection of removed CRLs
					foreach (BC.Asn1.X509.CertificateList certList in revocationValues.GetCrlVals())
					{
						// No duplicate check is done here, so a CRL appearing twice is returned
						// twice.
						removedCrls.Add(Crl.GetInstance(certList));
					}
					BC.Asn1.Cms.Attribute newAttr;
					{
						newAttr = new BC.Asn1.Cms.Attribute(
							new BC.Asn1.DerObjectIdentifier(Oids.RevocationValuesAttribute),
							new BC.Asn1.BerSet(new Pki.Asn1.RevocationValuesCades221(null, revocationValues.GetOcspVals(), null).ToAsn1Object())
						);
						unsigned.AddObject(newAttr.ToAsn1Object());
					}
				}
				else
				{
					// add the attribute to the unsigned attributes
					unsigned.AddObject(unsignedAttr);
				}
			}

			// Only the unsigned attributes change. The signed attributes and signature value are
			// reused, so the signature stays verifiable.
			var newSi = new BC.Asn1.Cms.SignerInfo(si.SignerID, si.DigestAlgorithm, si.AuthenticatedAttributes,
				si.DigestEncryptionAlgorithm, si.EncryptedDigest, new BC.Asn1.BerSet(unsigned));

			var siSet = new BC.Asn1.Asn1EncodableVector();
			for (int i = 0; i < contentInfo.SignerInfos.Count; i++)
			{
				if (i == signerIndex)
				{
					siSet.AddObject(newSi.ToAsn1Object());
				}
				else
				{
					siSet.AddObject(contentInfo.SignerInfos[i]);
				}
			}

			var newSignedData = new BC.Asn1.Cms.SignedData(contentInfo.DigestAlgorithms, contentInfo.EncapContentInfo,
				contentInfo.Certificates, contentInfo.CRLs, new BC.Asn1.BerSet(siSet));

			// update the content info
			this.updateContentInfo(newSignedData);

			return removedCrls;
		}

		/// <summary>
		/// Removes the Revocation Values unsigned attribute from the signature.
		/// </summary>
		/// <returns>The list of CRLs removed from the unsigned attributes</returns>
		public List<Crl> RemoveAllRevocationValues()
		{
			BC.Asn1.Cms.SignerInfo si;

			var allRemovedCrls = new List<Crl>();

			var contentInfo = BC.Asn1.Cms.SignedData.GetInstance(this._encodableSignature.Content);

			var noRevocationValuesSis = new BC.Asn1.Asn1EncodableVector();

			foreach (BC.Asn1.Asn1Encodable encodable in contentInfo.SignerInfos)
			{
				var unsigned = new BC.Asn1.Asn1EncodableVector();
				si = BC.Asn1.Cms.SignerInfo.GetInstance(encodable);

				bool mustRebuildSi = false;
				foreach (BC.Asn1.Asn1Encodable unsignedAttr in si.UnauthenticatedAttributes ?? BC.Asn1.DerSet.Empty)
				{
					// decode the attribute
					BC.Asn1.Cms.Attribute attr = BC.Asn1.Cms.Attribute.GetInstance(unsignedAttr);
					if (attr.AttrType.Id == Oids.RevocationValuesAttribute)
					{

						// decode the attribute
						var revocationValues = RevocationValuesCades221.GetInstance(attr.AttrValues[0]);

						// put the CRLs in the collection of removed CRLs
						foreach (BC.Asn1.X509.CertificateList certList in revocationValues.GetCrlVals())
						{
							var crl = Crl.GetInstance(certList);
							// CRLs shared by several signers are returned once.
							if (!allRemovedCrls.Contains(crl))
								allRemovedCrls.Add(crl);
						}
						{
							var newAttr = new BC.Asn1.Cms.Attribute(
								new BC.Asn1.DerObjectIdentifier(Oids.RevocationValuesAttribute),
								new BC.Asn1.BerSet(new Pki.Asn1.RevocationValuesCades221(null, revocationValues.GetOcspVals(), null).ToAsn1Object())
							);
							unsigned.AddObject(newAttr.ToAsn1Object());
							mustRebuildSi = true;
						}

					}
					else
					{
						// add the attribute to the unsigned attributes
						unsigned.AddObject(unsignedAttr);
					}
				}

				// Signers without revocation values keep their original encoding.
				if (mustRebuildSi)
				{
					var newSi = new BC.Asn1.Cms.SignerInfo(si.SignerID, si.DigestAlgorithm, si.AuthenticatedAttributes,
						si.DigestEncryptionAlgorithm, si.EncryptedDigest, new BC.Asn1.BerSet(unsigned));
					noRevocationValuesSis.AddObject(newSi.ToAsn1Object());
				}
				else
				{
					noRevocationValuesSis.AddObject(encodable);
				}
			}

			var newSignedData = new BC.Asn1.Cms.SignedData(contentInfo.DigestAlgorithms, contentInfo.EncapContentInfo,
				contentInfo.Certificates, contentInfo.CRLs, new BC.Asn1.BerSet(noRevocationValuesSis));

			// update the content info
			this.updateContentInfo(newSignedData);

			return allRemovedCrls;
		}

		/// <summary>
		/// Removes all unsigned attributes from the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		public void RemoveUnsignedAttributes(CadesSignerInfo signerInfo)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.removeUnsignedAttributes(si));
		}

		/// <summary>
		/// Removes all certificates as a whole from <see cref="SignedData"/>, 
		/// just to ensure a signature lower than the pkcs7 specification.
		/// </summary>
		/// <returns>The removed certificates, or null if the signature contains no certificates</returns>
		public List<PKCertificate> RemoveCertificates()
		{
			var signedData = BC.Asn1.Cms.SignedData.GetInstance(this._encodableSignature.Content);

			// check if the signature has certificates
			if (signedData.Certificates == null || signedData.Certificates.Count < 1)
			{
				return null;
			}

			var removedCerts = new List<PKCertificate>();
			foreach (BC.Asn1.Asn1Object asn1 in signedData.Certificates)
			{
				// Certificates that fail to decode are still removed from the signature, but they
				// are missing from the returned list.
				try
				{
					// decode the certificates
					removedCerts.Add(PKCertificate.Decode(asn1.GetEncoded()));
				}
				catch
				{
				}
			}

			var signedContent = new BC.Asn1.Cms.SignedData(signedData.DigestAlgorithms, signedData.EncapContentInfo,
				null, signedData.CRLs, signedData.SignerInfos);

			// update the content info
			this.updateContentInfo(signedContent);

			return removedCerts;
		}
		#endregion

		#region Adding attributes to the signature

		/// <summary>
		/// Adds the specified CRLs to the signature.
		/// </summary>
		/// <param name="crls">The CRLs</param>
		public void AddCrl(IEnumerable<Crl> crls)
		{
			var signedData = BC.Asn1.Cms.SignedData.GetInstance(this._encodableSignature.Content);

			BC.Asn1.Asn1Set newCrls;

			// Existing CRLs are merged with the new ones. Otherwise a fresh set is built, in which
			// duplicates among the given CRLs are not filtered.
			if (signedData.CRLs != null && signedData.CRLs.Count > 0)
			{
				// merge CRLs (discarding duplicates)
				newCrls = CadesEncoding.MergeCrlsSet(signedData.CRLs, crls);
			}
			else
			{
				// create a new collection
				newCrls = new BC.Asn1.BerSet(new BC.Asn1.Asn1EncodableVector(
					crls.Select(crl => crl.GetAsn1Object()).ToArray()));
			}

			var signedContent = new BC.Asn1.Cms.SignedData(signedData.DigestAlgorithms, signedData.EncapContentInfo,
				signedData.Certificates, newCrls, signedData.SignerInfos);

			// update the content info
			this.updateContentInfo(signedContent);
		}

		/// <summary>
		/// Adds the specified certificates to the signature.
		/// </summary>
		/// <param name="certificates">The certificates</param>
		public void AddCertificates(IEnumerable<PKCertificate> certificates)
		{
			var signedData = BC.Asn1.Cms.SignedData.GetInstance(this._encodableSignature.Content);

			BC.Asn1.Asn1Set newCerts;

			// Existing certificates are merged with the new ones. Otherwise a fresh set is built,
			// in which duplicates among the given certificates are not filtered.
			if (signedData.Certificates != null && signedData.Certificates.Count > 0)
			{
				// merge certificates (discarding duplicates)
				newCerts = CadesEncoding.MergeCertificatesSet(signedData.Certificates, certificates);
			}
			else
			{
				// create a new collection
				newCerts = new BC.Asn1.BerSet(new BC.Asn1.Asn1EncodableVector(
					certificates.Select(cert => cert.GetAsn1Object()).ToArray()));
			}

			var signedContent = new BC.Asn1.Cms.SignedData(signedData.DigestAlgorithms, signedData.EncapContentInfo,
				newCerts, signedData.CRLs, signedData.SignerInfos);

			// update the content info
			this.updateContentInfo(signedContent);
		}
		#endregion

		#region Content methods
		/// <summary>
		/// Removes the encapsulated content from this signature.
		/// </summary>
		/// <returns>The content that was removed</returns>
		public byte[] RemoveEncapsulatedContent()
		{
			var signedData = BC.Asn1.Cms.SignedData.GetInstance(this._encodableSignature.Content);

			if (signedData.EncapContentInfo == null || signedData.EncapContentInfo.Content == null)
			{
				return null;
			}

			byte[] content;
			// An octet string is unwrapped to its raw bytes, while any other content is returned
			// in its full encoding.
			if (signedData.EncapContentInfo.Content is BC.Asn1.Asn1OctetString)
			{
				content = ((BC.Asn1.Asn1OctetString) signedData.EncapContentInfo.Content).GetOctets();
			}
			else
			{
				// get the encoded value of content
				content = signedData.EncapContentInfo.Content.GetEncoded();
			}

			// The content type is kept and only the content is dropped, so the result becomes a
			// detached signature over the same data.
			var newContentInfo = new BC.Asn1.Cms.ContentInfo(signedData.EncapContentInfo.ContentType, null);

			var signedContent = new BC.Asn1.Cms.SignedData(signedData.DigestAlgorithms, newContentInfo,
				signedData.Certificates, signedData.CRLs, signedData.SignerInfos);

			// update the content info
			this.updateContentInfo(signedContent);
			
			return content;
		}

		/// <summary>
		/// Adds encapsulated content to this signature.
		/// </summary>
		/// <param name="content">The content</param>
		public void AddEncapsulatedContent(byte[] content)
		{
			var signedData = BC.Asn1.Cms.SignedData.GetInstance(this._encodableSignature.Content);

			// check if the signature has content info and if the content is empty
			if (signedData.EncapContentInfo == null || signedData.EncapContentInfo.Content != null)
			{
				// the signature already has content
				return;
			}

			BC.Asn1.Cms.ContentInfo contentInfo = new BC.Asn1.Cms.ContentInfo(
				signedData.EncapContentInfo.ContentType,
				new LazyLoadedOctetString(content));

			var signedContent = new BC.Asn1.Cms.SignedData(signedData.DigestAlgorithms, contentInfo,
				signedData.Certificates, signedData.CRLs, signedData.SignerInfos);

			// update the content info
			this.updateContentInfo(signedContent);
		}
		#endregion
		#region Signer info editing





		/// <summary>
		/// Adds the specified unsigned attribute to a specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="oid">The attribute's Oid</param>
		/// <param name="value">The attribute's value</param>
		internal void AddUnsignedAttribute(CadesSignerInfo signerInfo, string oid, object value)
		{
			// test if the value is a byte[] - this makes things easier for us
			if (value is byte[])
			{
				// it's an octet string
				this.editSignerInfo(signerInfo, (CadesSignerInfo si) =>
					this.addUnsignedAttributes(si.Asn1Encodable,
					CadesEncoding.EncodeSingleValueAttribute(oid, InternalUtil.ToAsn1Object((byte[]) value)))
				);
			}
			else
			{
				// not an octet string - encode the value to obtain the asn encoded value
				this.editSignerInfo(signerInfo, (CadesSignerInfo si) =>
					this.addUnsignedAttributes(si.Asn1Encodable,
					CadesEncoding.EncodeSingleValueAttribute(oid, Pki.Asn1.Asn1Util.Encode(value)))
				);
			}
		}

		#region Timestamps
		/// <summary>
		/// Adds the SignatureTimestamp unsigned attribute to the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="requester">An <see cref="ITimestampRequester"/> that will be used to generate the timestamp</param>
		public void AddSignatureTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester)
		{
			this.editSignerInfo(signerInfo, (si) => this.addSignatureTimestamp(si, requester));
		}

		/// <summary>
		/// Adds the SignatureTimestamp unsigned attribute to the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="requester">An <see cref="ITimestampRequester"/> that will be used to generate the timestamp</param>
		/// <param name="policy">A <see cref="CadesPolicySpec"/> that will be applied to the generated timestamp</param>
		public void AddSignatureTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester, CadesPolicySpec policy)
		{
			this.editSignerInfo(signerInfo, (si) => this.addSignatureTimestamp(si, requester, policy));
		}

		/// <summary>
		/// Adds the SignatureTimestamp unsigned attribute to the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="requester">An <see cref="ITimestampRequester"/> that will be used to generate the timestamp</param>
		/// <param name="policy">The policy to apply to the generated timestamp</param>
		/// <param name="store">A <see cref="Stores.IReferencedCrlStore"/> from which referenced CRLs will be obtained</param>
		public void AddSignatureTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester, CadesPolicySpec policy, IReferencedCrlStore store)
		{
			this.editSignerInfo(signerInfo, (si) => this.addSignatureTimestamp(si, requester, policy, store));
		}

		/// <summary>
		/// Adds the Certificate and CRL Timestamp References unsigned attribute to the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="requester">An <see cref="ITimestampRequester"/> that will be used to generate the timestamp</param>
		public void AddCertCrlTimestampReferences(CadesSignerInfo signerInfo, ITimestampRequester requester)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.addCertsAndCrlsTimestamp(si, requester));
		}

		/// <summary>
		/// Adds the Certificate and CRL Timestamp References unsigned attribute to the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="requester">An <see cref="ITimestampRequester"/> that will be used to generate the timestamp</param>
		/// <param name="policy">A <see cref="CadesPolicySpec"/> to apply to the generated timestamp</param>
		public void AddCertCrlTimestampReferences(CadesSignerInfo signerInfo, ITimestampRequester requester, CadesPolicySpec policy)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.addCertsAndCrlsTimestamp(si, requester, policy));
		}

		/// <summary>
		/// Adds the CAdES-C Timestamp unsigned attribute to the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="requester">An <see cref="ITimestampRequester"/> that will be used to generate the timestamp</param>
		public void AddCadesCTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.addCadesCTimestamp(si, requester));
		}

		/// <summary>
		/// Adds the CAdES-C Timestamp unsigned attribute to the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="requester">An <see cref="ITimestampRequester"/> that will be used to generate the timestamp</param>
		/// <param name="policy">A <see cref="CadesPolicySpec"/> to apply to the generated timestamp</param>
		public void AddCadesCTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester, CadesPolicySpec policy)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.addCadesCTimestamp(si, requester, policy));
		}

		/// <summary>
		/// Adds the CAdES-C Timestamp unsigned attribute to the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="requester">An <see cref="ITimestampRequester"/> that will be used to generate the timestamp</param>
		/// <param name="policy">A <see cref="CadesPolicySpec"/> to apply to the generated timestamp</param>
		/// <param name="store">A <see cref="Stores.IReferencedCrlStore"/> from which referenced CRLs will be obtained</param>
		public void AddCadesCTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester, CadesPolicySpec policy, IReferencedCrlStore store)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.addCadesCTimestamp(si, requester, policy, store));
		}

		/// <summary>
		/// Adds the CAdES-X long type 1 Timestamp (ArchiveTimestamp) unsigned attribute to the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="requester">An <see cref="ITimestampRequester"/> that will be used to generate the timestamp</param>
		/// <param name="policy">A <see cref="CadesPolicySpec"/> to apply to the generated timestamp</param>
		public void AddArchiveTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester, CadesPolicySpec policy)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.addArchiveTimestamp(si, requester, policy));
		}

		/// <summary>
		/// Adds the CAdES-X long type 1 Timestamp (ArchiveTimestamp) unsigned attribute to the specified <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer info to be updated</param>
		/// <param name="requester">An <see cref="ITimestampRequester"/> that will be used to generate the timestamp</param>
		/// <param name="policy">A <see cref="CadesPolicySpec"/> to apply to the generated timestamp</param>
		/// <param name="store">A <see cref="Stores.IReferencedCrlStore"/> from which referenced CRLs will be obtained</param>
		public void AddArchiveTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester, CadesPolicySpec policy, IReferencedCrlStore store)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.addArchiveTimestamp(si, requester, policy, store));
		}
		#endregion

		/// <summary>
		/// Updates a CAdES-BES signature to one of the basic levels specified in the <see cref="CadesPolicySpec" />.
		/// </summary>
		/// <param name="signerInfo">The <see cref="CadesSignerInfo"/> to be adapted</param>
		/// <param name="policy">The <see cref="CadesPolicySpec"/> to which the signature should be adjusted</param>
		public void AdjustReferencesAndValues(CadesSignerInfo signerInfo, CadesPolicySpec policy)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.adjustReferencesAndValues(si, policy));
		}

		/// <summary>
		/// Updates a CAdES-BES signature to one of the basic levels specified in the <see cref="CadesPolicySpec" />.
		/// </summary>
		/// <param name="signerInfo">The <see cref="CadesSignerInfo"/> to be adapted</param>
		/// <param name="policy">The <see cref="CadesPolicySpec"/> to which the signature should be adjusted</param>
		/// <param name="store">The <see cref="IReferencedCrlStore"/> from which referenced CRLs will be obtained</param>
		public void AdjustReferencesAndValues(CadesSignerInfo signerInfo, CadesPolicySpec policy, IReferencedCrlStore store)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.adjustReferencesAndValues(si, policy, store));
		}

		/// <summary>
		/// Updates the complete certificate and the complete revocation references and the encapsulated values of a
		/// <see cref="CadesSignerInfo"/>.
		/// </summary>
		/// <param name="signerInfo">The signer for which the changes will be updated</param>
		/// <param name="validationResults">The <see cref="ValidationResults" /> from which the certificates and revocation
		/// values will be obtained, via the GetValidatedCertificates and GetAllUsedRevocationValues methods</param>
		/// <param name="digestAlgorithm">The <see cref="DigestAlgorithm" /> to use when computing the hashes of the
		/// references to the certificates and revocation values.</param>
		public void UpdateReferencesAndValues(CadesSignerInfo signerInfo, ValidationResults validationResults, DigestAlgorithm digestAlgorithm)
		{
			var caCertificates = InternalUtil.GetCACertificates(validationResults.GetValidatedCertificates(),
				signerInfo.SigningCertificate);
			this.UpdateReferencesAndValues(signerInfo, caCertificates, validationResults.GetAllUsedRevocationValues(), digestAlgorithm);
		}

		/// <summary>
		/// Updates the encapsulated values of a <see cref="CadesSignerInfo"/>, also updating other attributes such as 
		/// Complete Certificate and Revocation Refs.
		/// </summary>
		/// <param name="signerInfo">The signer for whom the changes will be updated</param>
		/// <param name="caCertificates">The CA certificates to encapsulate</param>
		/// <param name="revocationValues">The revocation values to encapsulate</param>
		/// <param name="digestAlgorithm">The algorithm that will be used to create the hashes of the revocation values</param>
		public void UpdateReferencesAndValues(CadesSignerInfo signerInfo, IEnumerable<Certificate> caCertificates,
			IEnumerable<UsedRevocationValues> revocationValues, DigestAlgorithm digestAlgorithm)
		{
			this.editSignerInfo(signerInfo, (CadesSignerInfo si) => this.updateReferencesAndValues(si, caCertificates, revocationValues,
				digestAlgorithm));
		}

		// adds unsigned attributes to a signerinfo (adds to the existing set)
		private BC.Asn1.Cms.SignerInfo addUnsignedAttributes(BC.Asn1.Cms.SignerInfo encodable, params BC.Asn1.Cms.Attribute[] attributes)
		{
			BC.Asn1.Asn1Set unsigned;

			// Without unsigned attributes, a new set is created. Otherwise the attributes are
			// appended to the existing set object.
			if (encodable.UnauthenticatedAttributes == null)
			{
				unsigned = new BC.Asn1.BerSet(new BC.Asn1.Asn1EncodableVector(attributes));
			}
			else
			{
				var merged = new BC.Asn1.Asn1EncodableVector(encodable.UnauthenticatedAttributes.ToArray());
				foreach (var attribute in attributes)
				{
					merged.Add(attribute);
				}
				unsigned = new BC.Asn1.BerSet(merged);
			}

			return new BC.Asn1.Cms.SignerInfo(encodable.SignerID, encodable.DigestAlgorithm, encodable.AuthenticatedAttributes,
				encodable.DigestEncryptionAlgorithm, encodable.EncryptedDigest, unsigned);
		}

		// adds unsigned attributes to a signerinfo (adds to the existing set)
		private BC.Asn1.Cms.SignerInfo addUnsignedAttributes(BC.Asn1.Cms.SignerInfo encodable, params byte[][] attributes)
		{
			BC.Asn1.Asn1Set unsigned;

			if (encodable.UnauthenticatedAttributes == null)
			{
				unsigned = new BC.Asn1.BerSet(new BC.Asn1.Asn1EncodableVector(attributes.ToList()
					.ConvertAll((att) => InternalUtil.ToAsn1Object(att)).ToArray()));
			}
			else
			{
				var merged = new BC.Asn1.Asn1EncodableVector(encodable.UnauthenticatedAttributes.ToArray());
				foreach (var attribute in attributes)
				{
					merged.Add(InternalUtil.ToAsn1Object(attribute));
				}
				unsigned = new BC.Asn1.BerSet(merged);
			}

			return new BC.Asn1.Cms.SignerInfo(encodable.SignerID, encodable.DigestAlgorithm, encodable.AuthenticatedAttributes,
				encodable.DigestEncryptionAlgorithm, encodable.EncryptedDigest, unsigned);
		}

		// obtains the timestamp token for the signatureValue (unencoded)
		private BC.Asn1.Cms.SignerInfo addSignatureTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester,
			CadesPolicySpec policy = null, IReferencedCrlStore store = null)
		{
			var si = signerInfo.Asn1Encodable;

			// The signature timestamp covers the hash of the raw signature value, computed with
			// the signer's own digest algorithm.
			var digest = new DigestAlgorithmAndValue(signerInfo.DigestAlgorithm,
				signerInfo.DigestAlgorithm.ComputeHash(signerInfo.SignatureValue));
			
			CadesTimestamp timestamp = null;
			try
			{
				// ask the timestamp service for the timestamp
				timestamp = requester.GetTimestamp(digest);

				if (timestamp == null)
				{
					throw new Exception(String.Format(t.A(1625966676)));
				}

				// we should check da policy of the given timestamp
				if (policy != null)
				{
					// we'll perform the trust check using an external method - the timestamp is decoded,
					// we give it to the policy, try to validate it and generate it again
					var editor = new CadesSignatureEditor(timestamp);
					editor.AdjustReferencesAndValues(timestamp.Signers.First(), policy, store);
					timestamp = editor.GetSignature() as CadesTimestamp;

					var vr = timestamp.ValidateSignature(timestamp.Signers.First(), policy);
					if (!vr.IsValid)
					{
						// A token that fails validation aborts the edit, and nothing is added to
						// the signer.
						throw new Exception(t.A(1625966983) + vr);
					}
				}
			}
			catch (Exception ex)
			{
				// just re-throw, so that the caller gets the original exception
				throw ex;
			}

			// create the attribute
			var attribute = CadesEncoding.EncodeSignatureTimestampAttribute(timestamp);

			// and add it
			return this.addUnsignedAttributes(si, attribute);
		}

		// obtains the timestamp - for the complete certificate and crl references
		private BC.Asn1.Cms.SignerInfo addCertsAndCrlsTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester,
			CadesPolicySpec policy = null, IReferencedCrlStore store = null)
		{
			var si = signerInfo.Asn1Encodable;

			// according to 6.3.5, the message to be timestamped includes SignatureValue and all of the unsigned attributes

			var message = CadesEncoding.EncodeCertCrlTimestampToMesssage(signerInfo.UnsignedAttributes);

			var digest = new DigestAlgorithmAndValue(signerInfo.DigestAlgorithm,
				signerInfo.DigestAlgorithm.ComputeHash(message));
			
			CadesTimestamp timestamp = null;
			try
			{
				// ask the timestamp service for the timestamp
				timestamp = requester.GetTimestamp(digest);

				if (timestamp == null)
				{
					throw new Exception(String.Format(t.A(1625967090)));
				}

				// we should check da policy of the given timestamp
				if (policy != null)
				{
					// we'll perform the trust check using an external method - the timestamp is decoded,
					// we give it to the policy, try to validate it and generate it again
					var editor = new CadesSignatureEditor(timestamp);
					editor.AdjustReferencesAndValues(timestamp.Signers.First(), policy, store);
					timestamp = editor.GetSignature() as CadesTimestamp;

					var vr = timestamp.ValidateSignature(timestamp.Signers.First(), policy);
					if (!vr.IsValid)
					{
						throw new Exception(t.A(1625967071) + vr);
					}
				}
			}
			catch (Exception ex)
			{
				// just re-throw, so that the caller gets the original exception
				throw ex;
			}

			var attribute = CadesEncoding.EncodeCertCrlTimestamp(timestamp);

			// and add it
			return this.addUnsignedAttributes(si, attribute);
		}

		// creates a CAdES-C timestamp
		private BC.Asn1.Cms.SignerInfo addCadesCTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester,
			CadesPolicySpec policy = null, IReferencedCrlStore store = null)
		{
			var si = signerInfo.Asn1Encodable;

			// according to 6.3.5, the message to be timestamped includes SignatureValue and all 
			// of the unsigned attributes (cumulative)

			var message = CadesEncoding.EncodeCadesCTimestampMessage(signerInfo.SignatureValue, signerInfo.UnsignedAttributes);

			var digest = new DigestAlgorithmAndValue(signerInfo.DigestAlgorithm,
				signerInfo.DigestAlgorithm.ComputeHash(message));

			CadesTimestamp timestamp = null;
			try
			{
				// ask the timestamp service for the timestamp
				timestamp = requester.GetTimestamp(digest);

				if (timestamp == null)
				{
					throw new Exception(String.Format(t.A(1625966853)));
				}

				// we should check da policy of the given timestamp
				if (policy != null)
				{
					// we'll perform the trust check using an external method - the timestamp is decoded,
					// we give it to the policy, try to validate it and generate it again
					var editor = new CadesSignatureEditor(timestamp);
					editor.AdjustReferencesAndValues(timestamp.Signers.First(), policy, store);
					timestamp = editor.GetSignature() as CadesTimestamp;

					var vr = timestamp.ValidateSignature(timestamp.Signers.First(), policy);
					if (!vr.IsValid)
					{
						throw new Exception(t.A(1625966961) + vr);
					}
				}
			}
			catch (Exception ex)
			{
				// just re-throw, so that the caller gets the original exception
				throw ex;
			}

			// encode the timestamp as an attribute
			var attribute = CadesEncoding.EncodeCadesCTimestampAttribute(timestamp);
			// and add it
			return this.addUnsignedAttributes(si, attribute);
		}

		// adds an Archive Timestamp
		private BC.Asn1.Cms.SignerInfo addArchiveTimestamp(CadesSignerInfo signerInfo, ITimestampRequester requester,
			CadesPolicySpec policy = null, IReferencedCrlStore store = null)
		{
			var si = signerInfo.Asn1Encodable;

			// the message to be timestamped is composed by all the encodable things in the original content info
			var message = CadesEncoding.EncodeArchiveTimestampMessage(this.Signature, signerInfo, null, false);

			var digest = new DigestAlgorithmAndValue(signerInfo.DigestAlgorithm,
				signerInfo.DigestAlgorithm.ComputeHash(message));
			
			CadesTimestamp timestamp = null;
			try
			{
				// ask the timestamp service for the timestamp
				timestamp = requester.GetTimestamp(digest);

				if (timestamp == null)
				{
					throw new Exception(String.Format(t.A(1625966942)));
				}

				// we should check da policy of the given timestamp
				if (policy != null)
				{
					// we'll perform the trust check using an external method - the timestamp is decoded,
					// we give it to the policy, try to validate it and generate it again
					var editor = new CadesSignatureEditor(timestamp);
					editor.AdjustReferencesAndValues(timestamp.Signers.First(), policy, store);
					timestamp = editor.GetSignature() as CadesTimestamp;

					var vr = timestamp.ValidateSignature(timestamp.Signers.First(), policy);
					if (!vr.IsValid)
					{
						throw new Exception(t.A(1625967242) + vr);
					}
				}
			}
			catch (Exception ex)
			{
				// just re-throw, so that the caller gets the original exception
				throw ex;
			}

			// create the attribute
			var attribute = CadesEncoding.EncodeArchiveTimestampAttribute(timestamp);

			// and add it
			return this.addUnsignedAttributes(si, attribute);
		}

		private BC.Asn1.Cms.SignerInfo adjustCadesCTimestamp(CadesSignerInfo signerInfo, CadesPolicySpec policy)
		{
			var errors = new List<string>();
			var timestampToKeep = new List<CadesTimestamp>();

			// CAdES-C timestamps are tried oldest first, and only the first one that adjusts
			// successfully survives. Every other CAdES-C timestamp attribute is removed.
			foreach (var ts in signerInfo.CadesCTimestamps.OrderBy(ts => ts.GenTime))
			{
				try
				{
					var editor = CadesSignatureEditor.Open(ts);
					editor.AdjustReferencesAndValues(ts.Signers.First(), policy);
					var newTimestamp = editor.GetSignature() as CadesTimestamp;
					timestampToKeep.Add(newTimestamp);
					break;
				}
				catch (Exception ex)
				{
					errors.Add(ex.Message);
				}
			}

			if (timestampToKeep.Count == 0)
			{
				// The error message collects the failure reason of every timestamp that was tried.
				throw new Exception(String.Format(t.A(1625967347), String.Join(t.A(1626001052), errors.ToArray())));
			}

			var attrsToKeep = signerInfo.UnsignedAttributes.FindAll(attr => attr.AttrType.Id != Oids.CadesCTimestampAttribute);
			attrsToKeep.Add(CadesEncoding.EncodeCadesCTimestampAttribute(timestampToKeep.First()));

			var si = signerInfo.Asn1Encodable;
			return new BC.Asn1.Cms.SignerInfo(si.SignerID, si.DigestAlgorithm, si.AuthenticatedAttributes,
				si.DigestEncryptionAlgorithm, si.EncryptedDigest, new BC.Asn1.BerSet(new BC.Asn1.Asn1EncodableVector(attrsToKeep.ToArray())));
		}

		private BC.Asn1.Cms.SignerInfo adjustArchiveTimestamp(CadesSignerInfo signerInfo, CadesPolicySpec policy)
		{
			// Archive timestamps are tried newest first, stopping at the first success.
			var ts = signerInfo.ArchiveTimestamps.OrderByDescending(t => t.GenTime);

			CadesTimestamp timestampToKeep = null;
			var tsToKeep = new List<CadesTimestamp>();
			var errors = new List<string>();
			foreach (var timestamp in ts)
			{
				try
				{
					var editor = CadesSignatureEditor.Open(timestamp);
					editor.AdjustReferencesAndValues(timestamp.Signers.First(), policy);
					timestampToKeep = editor.GetSignature() as CadesTimestamp;
					tsToKeep.Add(timestamp);
					break;
				}
				catch (Exception ex)
				{
					// Timestamps that failed are recorded too, so their attributes are dropped
					// along with the one that was replaced.
					tsToKeep.Add(timestamp);
					errors.Add(ex.Message);
				}
			}
			
			if (timestampToKeep == null)
			{
				// all timestamps are errored - worst case scenario
				throw new Exception(string.Format(global::t.A(1625967137), String.Join(global::t.A(1626001052), errors.ToArray())));
			}

			var attrsToKeep = new List<BC.Asn1.Cms.Attribute>();
			foreach (var attr in signerInfo.UnsignedAttributes)
			{
				if (attr.AttrType.Id != Oids.ArchiveTimestamp)
				{
					attrsToKeep.Add(attr);
				}
				else
				{
					// decode the timestamp (in the attribute)
					var encodedTs = CadesTimestamp.Open(attr.AttrValues[0].GetEncoded());
					// Archive timestamp attributes are dropped when their decoded token equals one
					// of the tried timestamps. Untried archive timestamps are kept.
					if (!tsToKeep.Any(t => t.EncodedValue.SequenceEqual(encodedTs.EncodedValue)))
					{
						attrsToKeep.Add(attr);
					}
				}
			}

			// The adjusted archive timestamp is appended after all other unsigned attributes.
			attrsToKeep.Add(CadesEncoding.EncodeArchiveTimestampAttribute(timestampToKeep));

			var si = signerInfo.Asn1Encodable;
			return new BC.Asn1.Cms.SignerInfo(si.SignerID, si.DigestAlgorithm, si.AuthenticatedAttributes,
				si.DigestEncryptionAlgorithm, si.EncryptedDigest, new BC.Asn1.BerSet(new BC.Asn1.Asn1EncodableVector(attrsToKeep.ToArray())));
		}

		// adjusts a signerinfo to the specified policy
		private BC.Asn1.Cms.SignerInfo adjustReferencesAndValues(CadesSignerInfo signerInfo, CadesPolicySpec policy, IReferencedCrlStore store = null)
		{
			// if the policy doesn't need any basic improvement, give back the signer as-is
			if (!policy.AttributeGeneration.IncludeCompleteCertificateReferences && !policy.AttributeGeneration.IncludeCompleteRevocationReferences &&
				!policy.AttributeGeneration.IncludeCertificateValues && !policy.AttributeGeneration.IncludeRevocationValues)
			{
				// If the policy asks for no references or values, the signer is returned
				// unchanged, without validation.
				return signerInfo.Asn1Encodable;
			}

			//
			// CAdES-A - we can't extend it, so just try to use it
			//
			if (policy.AttributeGeneration.ArchiveTimestamp == GenerationRequirementLevels.Must && signerInfo.ArchiveTimestamps.Count > 0)
			{
				// An existing archive timestamp is kept and adjusted, not extended. The
				// timestamp's own policy comes from PreviousArchiveTimestampPolicy.
				return this.adjustArchiveTimestamp(signerInfo, policy.PreviousArchiveTimestampPolicy);
			}

			//
			// CAdES-C
			//
			if (policy.AttributeGeneration.CadesCTimeStamp == GenerationRequirementLevels.Must && signerInfo.CadesCTimestamps.Count > 0)
			{
				return this.adjustCadesCTimestamp(signerInfo, policy.CadesCTimestampPolicy);
			}

			//
			// CAdES-X and other stuff that must be removed/replaced...
			//
			
			// create a list to keep the unsigned attributes
			// delete all attributes we're going to replace
			var attrsToRemove = new List<string>
			{
				Oids.CompleteCerticateRefsAttribute,
				Oids.CompleteRevocationRefsAttribute,
				Oids.CertificateValuesAttribute,
				Oids.RevocationValuesAttribute
			};

			// find suitable timestamps
			var timestampsToKeep = new List<CadesTimestamp>();
			// Signature timestamps are tried oldest first. The first one that can be adjusted to
			// the timestamp policy is the only one kept; failures are logged and the next one is
			// tried.
			if (policy.AttributeGeneration.SignatureTimestamp == GenerationRequirementLevels.Must && signerInfo.SignatureTimeStamps.Count > 0)
			{
				foreach (var ts in signerInfo.SignatureTimeStamps.OrderBy(stamp => stamp.GenTime))
				{
					try
					{
						CadesSignatureEditor editor = CadesSignatureEditor.Open(ts);
						editor.AdjustReferencesAndValues(ts.Signers.First(), policy.SignatureTimestampPolicy);
						var newTimestamp = editor.GetSignature() as CadesTimestamp;
						timestampsToKeep.Add(newTimestamp);
						break;
					}
					catch (Exception ex)
					{
						Logger.Warning(ex, t.A(1625967127));
					}
				}

				// When the policy requires a signature timestamp and none of the existing ones can
				// be adjusted, the whole operation fails.
				if (timestampsToKeep.Count == 0)
				{
					throw new Exception(t.A(1625967189));
				}
			}

			// validate the certificate chain
			var validationOptions = new CertificateValidationOptions(policy)
			{
				CertificateStore = this.Signature
			};

			// A kept timestamp replaces all existing signature timestamp attributes. Its
			// generation time becomes the reference date for validating the chain, not the current
			// time.
			if (timestampsToKeep.Count > 0)
			{
				// mark it to delete signature timestamps
				attrsToRemove.Add(Oids.SignatureTimestampAttribute);
				// specify the verification date
				validationOptions.DateReference = timestampsToKeep.First().GenTime;
			}

			var signingCertificate = signerInfo.SigningCertificate;
			var validationResults = signingCertificate.Validate(validationOptions);

			// check if it's a valid signature
			if (!validationResults.IsValid)
			{
				Logger.Warning(String.Format(t.A(1625967492), validationResults));
				// the report will contain more details
				throw new ValidationException(validationResults);
			}
			
			// This keeps every unsigned attribute except those about to be regenerated. The new
			// ones are appended after the preserved ones.
			var newUnsigned = new BC.Asn1.Asn1EncodableVector(
				signerInfo.UnsignedAttributes
				.FindAll((attr) => !attrsToRemove.Any((oid) => oid == attr.AttrType.Id))
				.ToArray()
			);

			// add CAdES-X attributes, just to avoid having to validate them later on.
			var usedCertificates = validationResults.GetValidatedCertificates()
				.FindAll(c => !c.Equals(signingCertificate))
				.ConvertAll(c => (PKCertificate) c);
			var usedRevocationValues = validationResults.GetAllUsedRevocationValues();

			// refs and values
			if (policy.AttributeGeneration.IncludeCompleteCertificateReferences)
			{
				newUnsigned.AddObject(CadesEncoding.EncodeCompleteCertificateReferencesAttribute(
					usedCertificates, signerInfo.DigestAlgorithm));
			}

			if (policy.AttributeGeneration.IncludeCompleteRevocationReferences)
			{
				newUnsigned.AddObject(CadesEncoding.EncodeCompleteRevocationReferencesAttribute(
					usedRevocationValues, signerInfo.DigestAlgorithm));
			}

			if (policy.AttributeGeneration.IncludeCertificateValues)
			{
				newUnsigned.AddObject(CadesEncoding.EncodeCertificateValuesAttribute(
					usedCertificates.ConvertAll(c => (Certificate) c)));
			}

			if (policy.AttributeGeneration.IncludeRevocationValues)
			{
				newUnsigned.AddObject(CadesEncoding.EncodeRevocationValuesAttribute(
					usedRevocationValues));
			}

			// signature timestamp
			if (timestampsToKeep.Count > 0)
			{
				newUnsigned.AddObject(CadesEncoding.EncodeSignatureTimestampAttribute(timestampsToKeep.First()));
			}

			// put the crls in the store
			if (store != null)
			{
				// Each CRL used during validation is put in the store under the signer's digest
				// algorithm. This happens only after validation has succeeded.
				foreach (var crl in validationResults.GetAllUsedCrls())
				{
					store.PutCrl(signerInfo.DigestAlgorithm, crl.EncodedValue);
				}
			}

			var si = signerInfo.Asn1Encodable;
			return new BC.Asn1.Cms.SignerInfo(si.SignerID, si.DigestAlgorithm, si.AuthenticatedAttributes,
				si.DigestEncryptionAlgorithm, si.EncryptedDigest, new BC.Asn1.BerSet(newUnsigned));
		}

		// updates the certificate and revocation references and values of a signerinfo
		private BC.Asn1.Cms.SignerInfo updateReferencesAndValues(CadesSignerInfo signerInfo, IEnumerable<Certificate> caCertificates,
			IEnumerable<UsedRevocationValues> revocationValues, DigestAlgorithm digestAlgorithm)
		{
			// not using list initializers here because we have to dot his same code for the unsigned attributes,
			// and we can't use lists
			var attrsEnc = new BC.Asn1.Asn1EncodableVector();

			bool found_citref = false, found_revrefs = false, found_certvals = false, found_revvals = false;

			// Certificate references and values are rewritten only when at least one given CA
			// certificate is not already encapsulated. Revocation references and values are always
			// rewritten. For example, if every CA certificate is already among CertificateValues,
			// the existing certificate attributes are kept byte for byte.
			bool any = caCertificates.Any(c => !signerInfo.CertificateValues.Contains(c));
			// loop through the unsigned attributes and add only the relevant ones...
			foreach (var attr in signerInfo.UnsignedAttributes)
			{
				if (any && attr.AttrType.Id == Oids.CompleteCerticateRefsAttribute)
				{
					attrsEnc.Add(CadesEncoding.EncodeCompleteCertificateReferencesAttribute(
						caCertificates, digestAlgorithm));
					found_citref = true;
				}
				else if (attr.AttrType.Id == Oids.CompleteRevocationRefsAttribute)
				{
					attrsEnc.Add(CadesEncoding.EncodeCompleteRevocationReferencesAttribute(
						revocationValues, digestAlgorithm));
					found_revrefs = true;
				}
				else if (any && attr.AttrType.Id == Oids.CertificateValuesAttribute)
				{
					attrsEnc.Add(CadesEncoding.EncodeCertificateValuesAttribute(
						caCertificates));
					found_certvals = true;
				}
				else if (attr.AttrType.Id == Oids.RevocationValuesAttribute)
				{
					attrsEnc.Add(CadesEncoding.EncodeRevocationValuesAttribute(
						revocationValues));
					found_revvals = true;
				}
				else
				{
					attrsEnc.Add(attr);
				}
			}

			// Attributes that were not present before are appended at the end, after all existing
			// ones.
			if (any && !found_citref)
			{
				attrsEnc.Add(CadesEncoding.EncodeCompleteCertificateReferencesAttribute(
						caCertificates, digestAlgorithm));
			}

			if (!found_revrefs)
			{
				attrsEnc.Add(CadesEncoding.EncodeCompleteRevocationReferencesAttribute(
						revocationValues, digestAlgorithm));
			}

			if (any && !found_certvals)
			{
				attrsEnc.Add(CadesEncoding.EncodeCertificateValuesAttribute(
						caCertificates.Select(c => c).ToList()));
			}

			if (!found_revvals)
			{
				attrsEnc.Add(CadesEncoding.EncodeRevocationValuesAttribute(
						revocationValues));
			}

			var unsigned = new BC.Asn1.BerSet(attrsEnc);
			var si = signerInfo.Asn1Encodable;

			return new BC.Asn1.Cms.SignerInfo(si.SignerID, si.DigestAlgorithm, si.AuthenticatedAttributes,
				si.DigestEncryptionAlgorithm, si.EncryptedDigest, unsigned);
		}
		// adds certificate values (if not already defined) to the list of unsigned attributes
		private BC.Asn1.Cms.SignerInfo addCertificateValues(CadesSignerInfo signerInfo, List<Certificate> certs)
		{
			// Certificate values already in the signer are merged into the caller's list, skipping
			// duplicates. The caller's list is modified.
			if (signerInfo.CertificateValues.Count > 0)
			{
				foreach (var certificateValue in signerInfo.CertificateValues)
				{
					if (!certs.Contains(certificateValue))
						certs.Add(certificateValue);
				}
			}

			// The old certificate values attribute is dropped and a single merged one is appended
			// last.
			var unsigned = new BC.Asn1.Asn1EncodableVector(
				signerInfo.UnsignedAttributes.FindAll((attr) => attr.AttrType.Id != Oids.CertificateValuesAttribute).ToArray()
			);
			unsigned.AddObject(CadesEncoding.EncodeCertificateValuesAttribute(certs));

			var si = signerInfo.Asn1Encodable;
			return new BC.Asn1.Cms.SignerInfo(si.SignerID, si.DigestAlgorithm, si.AuthenticatedAttributes,
				si.DigestEncryptionAlgorithm, si.EncryptedDigest, new BC.Asn1.BerSet(unsigned));
		}

		// gets the index of a signer info
		private int getSignerInfoIndex(CadesSignerInfo signer)
		{
			// The signer is matched against the current Signature.Signers. Callers must pass a
			// signer from this editor's Signature after the last edit, or the lookup throws.
			int index = this.Signature.Signers.IndexOf(signer);
			if (index < 0)
			{
				throw new Exception(t.A(1625967569));
			}

			return index;
		}
		// updates the content info asn.1 structure
		private void updateContentInfo(BC.Asn1.Cms.SignedData signedData)
		{
			// Every edit funnels through here. The whole ContentInfo is re-encoded and parsed
			// again, so Signature, its Signers and their attributes always describe the latest
			// state. Any CadesSignerInfo a caller got before this call belongs to the previous
			// parse.
			this._encodableSignature = new BC.Asn1.Cms.ContentInfo(this._encodableSignature.ContentType, signedData);

			// update the internal state
			this._setSignature(CadesSignature.Open(this._encodableSignature.GetDerEncoded()));
			if (_stream != null)
			{
				// The fresh parse has no external data, so the detached content stream is rewound
				// and attached again after every edit. This requires a seekable stream.
				_stream.Position = 0;
				Signature.SetExternalData(_stream);
			}
		}

		// changes a signerinfo
		private void editSignerInfo(CadesSignerInfo signerInfo, Func<CadesSignerInfo, BC.Asn1.Cms.SignerInfo> editFunction)
		{
			BC.Asn1.Cms.SignedData contentInfo;

			// get the index of the signer
			int index = this.getSignerInfoIndex(signerInfo);
			
			// getSignerInfoIndex throws rather than returning a negative index, so reaching this
			// point means the signer was found.
			if (index < 0)
			{
				return;
			}

			// get the signedData
			contentInfo = BC.Asn1.Cms.SignedData.GetInstance(this._encodableSignature.Content);

			// check if the index is valid
			if (contentInfo.SignerInfos == null || contentInfo.SignerInfos.Count == 0 || contentInfo.SignerInfos.Count <= index)
			{
				return;
			}

			// create the new signer info contents
			var siSet = new BC.Asn1.Asn1EncodableVector();
			for (int i = 0; i < contentInfo.SignerInfos.Count; i++)
			{
				if (i == index)
				{
					// this is the signerinfo to edit
					// update our internal references...
					signerInfo = this.updateSignerInfo(signerInfo, contentInfo.SignerInfos[i]);
					siSet.Add(editFunction(signerInfo).ToAsn1Object());
				}
				else
				{
					// Other signers are copied as they are, in their original order, so signer
					// indexes stay stable across edits.
					siSet.Add(contentInfo.SignerInfos[i]);
				}
			}

			var signedData = new BC.Asn1.Cms.SignedData(contentInfo.DigestAlgorithms, contentInfo.EncapContentInfo,
				contentInfo.Certificates, contentInfo.CRLs, new BC.Asn1.BerSet(siSet));

			// update the content info
			this.updateContentInfo(signedData);
		}

		/// <summary>
		/// Builds a CadesSignerInfo straight from an encoded SignerInfo. Attributes and the
		/// signature value come from the encoding; algorithms and the signing certificate come from
		/// the original object.
		/// </summary>
		private CadesSignerInfo updateSignerInfo(CadesSignerInfo original, BC.Asn1.Asn1Encodable encodable)
		{
			// decode the signerinfo
			var si = BC.Asn1.Cms.SignerInfo.GetInstance(encodable);

			// create a new CadesSignerInfo object
			var newSigner = new CadesSignerInfo(si)
			{
				DigestAlgorithm = original.DigestAlgorithm,
				SignatureAlgorithm = original.SignatureAlgorithm,
				SignedAttributesEncoded = si.AuthenticatedAttributes.GetEncoded(),
			};
			
			newSigner.SignedAttributes.AddRange(CadesEncoding.DecodeAttributeSet(si.AuthenticatedAttributes));
			newSigner.UnsignedAttributes.AddRange(CadesEncoding.DecodeAttributeSet(si.UnauthenticatedAttributes));
			newSigner.SigningCertificate = original.SigningCertificate;
			newSigner.SignatureValue = si.EncryptedDigest.GetOctets();

			return newSigner;
		}
		
		// changes a signerinfo's unsigned attributes, filtered by the given oids (with no oids, all are removed)
		private BC.Asn1.Cms.SignerInfo removeUnsignedAttributes(CadesSignerInfo signerInfo, IEnumerable<string> attributesToKeep = null, IEnumerable<string> attributesToRemove = null)
		{
			var si = signerInfo.Asn1Encodable;

			var newUnsigned = new BC.Asn1.Asn1EncodableVector();
			
			// Without filters, every unsigned attribute is dropped.
			if ((attributesToKeep != null && attributesToKeep.Any()) || (attributesToRemove != null && attributesToRemove.Any()))
			{
				foreach (BC.Asn1.Asn1Encodable unsignedAttr in si.UnauthenticatedAttributes)
				{
					var attr = BC.Asn1.Cms.Attribute.GetInstance(unsignedAttr);
					string attrOid = attr.AttrType.Id;

					if ((attributesToRemove != null && attributesToRemove.Contains(attrOid)) ||
						(attributesToKeep != null && !attributesToKeep.Contains(attrOid)))
					{
						newUnsigned.AddObject(unsignedAttr);
					}
				}
			}

			return new BC.Asn1.Cms.SignerInfo(si.SignerID, si.DigestAlgorithm, si.AuthenticatedAttributes,
				si.DigestEncryptionAlgorithm, si.EncryptedDigest, new BC.Asn1.BerSet(newUnsigned));
		}
		#endregion
		#region Static Methods

		#region Merge
		/// <summary>
		/// Merges one or more <see cref="CadesSignature"/>s (with the same encapsulated content) into one.
		/// </summary>
		/// <param name="signatures">The signatures</param>
		/// <returns>A <see cref="BC.Asn1.Cms.ContentInfo"/> with the contents of the merged signatures</returns>
		public static byte[] MergeSignatures(params CadesSignature[] signatures)
		{
			return mergeSignatures(new List<CadesSignature>(signatures));
		}

		/// <summary>
		/// Merges one or more <see cref="CadesSignature"/>s (with the same encapsulated content) into one.
		/// </summary>
		/// <param name="signatures">The signatures</param>
		/// <returns>A <see cref="BC.Asn1.Cms.ContentInfo"/> with the contents of the merged signatures</returns>
		public static byte[] MergeSignatures(IEnumerable<CadesSignature> signatures)
		{
			return mergeSignatures(signatures);
		}

		/// <summary>
		/// Merges one or more <see cref="CadesSignature"/> into one with specified encapsulated content
		/// </summary>
		/// <param name="signatures">The signatures</param>
		/// <param name="encapsulatedContent">The encapsulated content</param>
		/// <returns>A <see cref="BC.Asn1.Cms.ContentInfo"/> with the contents of the merged signatures</returns>
		public static byte[] MergeSignatures(IEnumerable<CadesSignature> signatures, byte[] encapsulatedContent)
		{
			return mergeSignatures(signatures, encapsulatedContent);
		}

		// merges a bunch of signatures
		private static byte[] mergeSignatures(IEnumerable<CadesSignature> signatures, byte[] encapsulatedContent = null)
		{
			// Merging builds a new SignedData. Signatures that already carry archive timestamps
			// are rejected.
			if (signatures.Any(x => x.Signers.Any(s => s.ArchiveTimestamps.Count > 0)))
			{
				throw new Exception(t.A(1625967375));
			}
			// All inputs must declare the same encapsulated content type, because the merged
			// result carries a single content type.
			if (signatures.FirstOrDefault(x => x.EncapsulatedContentType.Oid != signatures.First().EncapsulatedContentType.Oid) != null)
			{
				throw new InvalidDataException(t.A(1625965708));
			}

			// Without explicit content, the content of the first signature that embeds it is used.
			// Detached-only inputs must therefore be given their content.
			if (encapsulatedContent == null)
			{
				// find a signature with encapsulated content
				var someSig = signatures.FirstOrDefault(x => x.HasEncapsulatedContent);
				if (someSig == null)
				{
					throw new InvalidDataException(t.A(1625965767));
				}
				encapsulatedContent = someSig.GetEncapsulatedContent();
			}

			var digests = new Dictionary<string, byte[]>();
			foreach (var sig in signatures)
			{
				if (sig.HasEncapsulatedContent)
				{
					// Every signature that embeds content must embed exactly the same bytes.
					// Detached ones are checked only through their digest.
					if (!K.ByteArraySequenceEqual(sig.GetEncapsulatedContent(), encapsulatedContent))
					{
						throw new InvalidDataException(t.A(1625965695));
					}
				}
				// Only the first signer of each signature is checked against the content.
				var firstSigner = K.ListFirstOrDefault(sig.Signers);
				// Hashes are cached per algorithm name. For example, three SHA-256 signatures hash
				// the content once and compare all three message digests against that value.
				if (!digests.ContainsKey(firstSigner.DigestAlgorithm.Name))
				{
					digests.Add(firstSigner.DigestAlgorithm.Name, firstSigner.DigestAlgorithm.ComputeHash(encapsulatedContent));
				}
				if (!digests[firstSigner.DigestAlgorithm.Name].SequenceEqual(firstSigner.MessageDigest))
				{
					// one of the signatures doesn't match the content
					throw new InvalidDataException(t.A(1625966006));
				}
			}

			BC.Asn1.Asn1Set signerInfos = null;
			BC.Asn1.Asn1Set certificates = null;
			BC.Asn1.Asn1Set crls = null;
			BC.Asn1.Asn1Set digestAlgorithms = null;
			
			var signaturesList = new List<CadesSignature>(signatures);
			// The sets start out null and grow signature by signature. Duplicate certificates,
			// CRLs, algorithms and signer infos are merged by CadesEncoding.
			for (int i = 0; i < signaturesList.Count; i++)
			{
				LazyLoadedSignedData signedData = signaturesList[i].Asn1Encodable.GetSignedData();

				// the certificates
				if (signedData.Certificates != null)
				{
					var certs = new List<PKCertificate>();
					foreach (BC.Asn1.Asn1Object cert in signedData.Certificates)
						certs.Add(PKCertificate.Decode(cert.GetEncoded()));
					certificates = CadesEncoding.MergeCertificatesSet(certificates, certs);
				}
				
				// the crls
				if (signedData.Crls != null)
				{
					var crlss = new List<Crl>();
					foreach (BC.Asn1.Asn1Object crl in signedData.Crls)
						crlss.Add(Crl.Decode(crl.GetEncoded()));
					crls = CadesEncoding.MergeCrlsSet(crls, crlss);

				}
				// the algorithms
				if (signedData.DigestAlgorithms != null)
				{
					foreach (BC.Asn1.Asn1Object x in signedData.DigestAlgorithms)
					{
						digestAlgorithms = CadesEncoding.MergeDigestAlgorithmsSet(digestAlgorithms,
							DigestAlgorithm.GetInstanceFromAsn1Object(BC.Asn1.X509.AlgorithmIdentifier.GetInstance(x)));
					}
				}

				if (signedData.SignerInfos != null)
				{
					for (int j = 0; j < signedData.SignerInfos.Count; j++)
					{
						var signerInfo = BC.Asn1.Cms.SignerInfo.GetInstance(signedData.SignerInfos[j]);
						signerInfos = CadesEncoding.MergeSignerInfoSet(signerInfos, signerInfo);
					}
				}
			}

			// create the encap content info
			var encapContent = new BC.Asn1.Cms.ContentInfo(new BC.Asn1.DerObjectIdentifier(signatures.First().EncapsulatedContentType.Oid),
				new BC.Asn1.DerOctetString(encapsulatedContent));

			var signedContent = new BC.Asn1.Cms.SignedData(digestAlgorithms, encapContent, certificates,
				crls, signerInfos);

			// create the final contentinfo
			var contentInfo = new BC.Asn1.Cms.ContentInfo(new BC.Asn1.DerObjectIdentifier(CmsContentType.SignedData.Oid),
				signedContent);

			return contentInfo.GetEncoded();
		}

		#endregion

		#region Split

		/// <summary>
		/// Splits a CAdES <see cref="CadesSignature"/> containing multiple signers into multiple <see cref="CadesSignature"/> (one for each signer).
		/// </summary>
		/// <param name="signatureContent">The current <see cref="CadesSignature"/></param>
		/// <returns>A list of <see cref="CadesSignature" />s</returns>
		public static Dictionary<CadesSignerInfo, byte[]> SplitSignature(byte[] signatureContent)
		{
			return CadesSignatureEditor.SplitSignature(CadesSignature.Open(signatureContent));
		}

		/// <summary>
		/// Splits a CAdES <see cref="CadesSignature"/> containing multiple signers into multiple <see cref="CadesSignature"/> (one for each signer).
		/// </summary>
		/// <param name="signature">The <see cref="CadesSignature"/></param>
		/// <returns>A list of <see cref="CadesSignature" />s</returns>
		public static Dictionary<CadesSignerInfo, byte[]> SplitSignature(CadesSignature signature)
		{
			if (signature.Signers.Any(si => si.ArchiveTimestamps.Count > 0))
			{
				throw new Exception(t.A(1625966047));
			}

			// split a content info with multiple signers in multiple SignedData objects, with only 1 signer each
			BC.Asn1.Cms.ContentInfo.GetInstance(signature.Asn1Encodable.ToAsn1Object());

			var ret = new Dictionary<CadesSignerInfo, byte[]>();
			// A single-signer signature is returned with its original encoding, unchanged.
			if (signature.Signers.Count == 1)
			{
				// nothing to do - already contains one signer
				ret.Add(signature.Signers.First(), signature.EncodedValue);
				return ret;
			}

			var signedData = signature.Asn1Encodable.GetSignedData();

			// Each output reuses the encapsulated content info, so a detached multi-signer
			// signature cannot be split.
			if (!signature.HasEncapsulatedContent)
			{
				throw new Exception(t.A(1625965916));
			}


			foreach (var signer in signature.Signers)
			{
				var si = signer.Asn1Encodable;

				BC.Asn1.Asn1Set crls = null, certs = null;
				
				// certificates
				signer.SigningCertificate.TryFillChain(signature);
				var certList = signer.SigningCertificate.GetCertificateChain();
				if (certList.Count > 0)
				{
					certs = new BC.Asn1.BerSet(new BC.Asn1.Asn1EncodableVector(certList.ConvertAll(c => c.GetAsn1Object()).ToArray()));
				}

				// crls
				var crlList = new List<Crl>();
				foreach (var crl in signature.Crls) // crls
				{
					// A CRL is kept when its issuer name matches the subject of any certificate in
					// the chain.
					if (certList.Any(c => c.SubjectName.IsEquivalent(crl.IssuerName)))
					{
						crlList.Add(crl);
					}
				}
				if (crlList.Count > 0)
				{
					crls = new BC.Asn1.BerSet(new BC.Asn1.Asn1EncodableVector(crlList.ConvertAll(c => c.GetAsn1Object()).ToArray()));
				}
				
				// set
				var setDigestAlgorithms = new BC.Asn1.BerSet(si.DigestAlgorithm);
				var setSignerInfo = new BC.Asn1.BerSet(si);

				var sd = new BC.Asn1.Cms.SignedData(setDigestAlgorithms, signedData.EncapContentInfo, certs,
					crls, setSignerInfo);

				var ci = new BC.Asn1.Cms.ContentInfo(new BC.Asn1.DerObjectIdentifier(CmsContentType.SignedData.Oid), sd);

				ret.Add(signer, ci.GetEncoded());
			}

			return ret;
		}

		#endregion

		public static byte[] AddEncapsulatedContent(CadesSignature signature, byte[] encapsulatedContent, bool bypassDigestVerifcation = false)
		{
			// verify signature
			if (signature.HasEncapsulatedContent)
			{
				throw new InvalidOperationException(t.A(1625966225));
			}
			// The content is checked only against the first signer's message digest, unless the
			// check is bypassed.
			if (!bypassDigestVerifcation &&
				!K.ByteArraySequenceEqual(signature.Signers.First().DigestAlgorithm.ComputeHash(encapsulatedContent),
				signature.Signers.First().MessageDigest))
			{
				throw new Exception(t.A(1625966280));
			}

			BC.Asn1.Cms.ContentInfo contentInfo =
				BC.Asn1.Cms.ContentInfo.GetInstance(BC.Asn1.Asn1Object.FromByteArray(signature.EncodedValue));
			// Only SignedData content can take encapsulated content.
			if (CmsContentType.GetInstanceByOid(contentInfo.ContentType.Id) != CmsContentType.SignedData)
			{
				throw new Exception(t.A(1625966187));
			}

			// The encapsulated content is always stored with the Data content type, whatever type
			// the signature declared before.
			var newContentInfo = new BC.Asn1.Cms.ContentInfo(new BC.Asn1.DerObjectIdentifier(CmsContentType.Data.Oid),
				new BC.Asn1.DerOctetString(encapsulatedContent));

			var signedData = BC.Asn1.Cms.SignedData.GetInstance(contentInfo.Content);

			var signedContent = new BC.Asn1.Cms.SignedData(signedData.DigestAlgorithms, newContentInfo,
				signedData.Certificates, signedData.CRLs, signedData.SignerInfos);

			var newContentInfoSC = new BC.Asn1.Cms.ContentInfo(new BC.Asn1.DerObjectIdentifier(CmsContentType.SignedData.Oid),
				signedContent);

			return newContentInfoSC.GetDerEncoded();
		}
	}
	#endregion
}
