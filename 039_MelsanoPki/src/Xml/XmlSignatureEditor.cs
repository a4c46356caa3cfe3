using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Exceptions;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Xml
{
	/// <summary>
	/// Provides facilities to open an XML document for editing, and allows appending
	/// new signatures.
	/// <para>
	/// The constructor of this class locates any signatures on the XML data. To obtain information 
	/// about the signatures, after instantiating the <c>XmlSignatureEditor</c>, use
	/// the property <see cref="Signatures"/>, which returns a list with all the signatures in the document.
	/// </para>
	/// <para>
	/// To deal with ambiguous ids, specify an <c>idResolutionTable</c>, which is a dictionary 
	/// of element ids mapped to their desired "Id" attribute.
	/// </para>
	/// </summary>
	/// <seealso cref="Signatures" />
	public class XmlSignatureEditor
	{
		private List<XmlSignature> signatures;

		private XmlSignatureLocator locator;
		private XmlNamespaceManager namespaceManager;

		private XmlDocument doc;

		/// <summary>
		/// Signatures are located once here, so nodes appended to the document later are not
		/// reflected in Signatures.
		/// </summary>
		private XmlSignatureEditor(XmlDocument xmlDocument, XmlIdResolutionTable idResolutionTable = null)
		{
			doc = xmlDocument;
			locator = new XmlSignatureLocator(doc, idResolutionTable);
			namespaceManager = XmlUtil.CreateNamespaceManager(doc);

			// Locate the signatures
			this.signatures = locator.GetSignatures();
		}

		/// <summary>
		/// List of signatures, read-only. 
		/// </summary>
		public List<XmlSignature> Signatures {
			get { return this.signatures; }
		}

		/// <summary>
		/// Opens the given document as a xml signature handler. Whether
		/// the document has signatures or not, the object returned is ready to receive 
		/// new signatures.
		/// </summary>
		/// <param name="xmlDocument">The XML document containing the signature.</param>
		/// <param name="idResolutionTable">XML element id to attribute mapping for ambiguous ids.</param>
		/// <returns><c>XmlSignatureEditor</c> instance.</returns>
		/// <seealso cref="Signatures"/>
		public static XmlSignatureEditor Open(XmlDocument xmlDocument, XmlIdResolutionTable idResolutionTable = null)
		{
			return new XmlSignatureEditor(xmlDocument, idResolutionTable);
		}

		/// <summary>
		/// Reads the provided XML document and opens it as a xml signature handler. Whether
		/// the document has signatures or not, the object returned is ready to receive 
		/// new signatures.
		/// </summary>
		/// <param name="xmlDocument">The XML document containing the signature.</param>
		/// <param name="idResolutionTable">XML element id to attribute mapping for ambiguous ids.</param>
		/// <returns><c>XmlSignatureEditor</c> instance.</returns>
		/// <seealso cref="Signatures"/>
		public static XmlSignatureEditor Open(byte[] xmlDocument, XmlIdResolutionTable idResolutionTable = null)
		{
			return Open(XmlUtil.LoadXml(xmlDocument), idResolutionTable);
		}

		internal byte[] ExtendArchiving(XmlSignature signature, ITimestampRequester requester, XmlPolicySpec policy, bool ignoreSameTsSigner = false)
		{
			return extendArchiving(signature, requester, policy, ignoreSameTsSigner);
		}

		/// <summary>
		/// Adds archive timestamps to a signature to prevent bit-fading in the long term.
		/// </summary>
		/// <remarks>
		/// <para>The signature is validated before the archive timestamp is added, and the operation is
		/// rejected if it is not valid. If the signature already has archive timestamps, the last valid one
		/// has its references and revocation values updated before the new timestamp is added.</para>
		/// <para>The timestamp is obtained from the given <see cref="ITimestampRequester"/>.</para>
		/// <para>Unless ignoreSameTsSigner is set, the new archive timestamp can't be signed by the same
		/// certificate that signed one of the previous archive timestamps.</para>
		/// </remarks>
		/// <param name="signature">The signature to extend.</param>
		/// <param name="requester">Object implementing<see cref="ITimestampRequester" />,
		/// capable of obtaining timestamps from a TSA.</param>
		/// <param name="policyMapper">Policy to adopt during ES-A creation and validation.</param>
		/// <param name="ignoreSameTsSigner">True to not check whether the new timestamp signer certificate
		/// has already signed a previous archive timestamp.</param>
		/// <returns>The new signature.</returns>
		public byte[] ExtendArchiving(XmlSignature signature, ITimestampRequester requester, IXmlPolicyMapperBySignature policyMapper, bool ignoreSameTsSigner = false)
		{
			if (policyMapper == null) throw new ArgumentNullException("policyMapper");

			return this.ExtendArchiving(signature, requester, policyMapper.GetPolicy(signature), ignoreSameTsSigner);
		}

		/// <summary>
		/// Validates the signature, refreshes the last valid archive timestamp if any, requests a
		/// new timestamp over the archive imprint and appends it to the unsigned properties of the
		/// same document.
		/// </summary>
		private byte[] extendArchiving(XmlSignature signature, ITimestampRequester requester, XmlPolicySpec policy, bool ignoreSameTsSigner)
		{
			// Validate arguments
			if (signature == null) throw new ArgumentNullException("signature");
			if (requester == null) throw new ArgumentNullException("requester");
			if (policy == null) throw new ArgumentNullException("policy");
			// All three parts of the archive timestamp policy are dereferenced below, so they are
			// checked up front.
			if (policy.ArchiveTimestampPolicy == null ||
				policy.ArchiveTimestampPolicy.AttributeGeneration == null ||
				policy.ArchiveTimestampPolicy.AttributeValidation == null)
			{
				throw new InvalidParameterException("policy.ArchiveTimestamp and all its members cannot be null");
			}

			try
			{
				ValidationResults sentVr;
				XmlTransformation transformation = XmlTransformation.ExclusiveC14N;

				// Validate the signature itself first
				ValidationResults vr = signature.Validate(policy);
				// An archive timestamp over an invalid signature would seal that invalid state, so
				// the operation is refused.
				if (!vr.IsValid)
				{
					// It should be valid, and really needs to be valid
					throw new InvalidArchiveOperationException("The signature is not currently valid and adding an archive timestamp"
						+ " now can lead to information loss", new ValidationException(vr));
				}

				List<PKCertificate> tsaCerts = new List<PKCertificate>();

				// Collect the signer certificates of the previous archive timestamps
				CadesTimestamp tempTimestamp;
				if (signature.ArchiveTimestamps.ListAny())
				{
					// Signer certificates of every previous archive timestamp, valid or not, are
					// kept for the same-signer check after the new timestamp arrives.
					tsaCerts = signature.ArchiveTimestamps.Select(at => at.EncapsulatedTimestamp.Signers.First().SigningCertificate).ToList();

					sentVr = null;
					XadesTimestamp lastAts = null;

					// Walks from the newest timestamp backwards so lastAts ends on the most recent
					// valid one; if none is valid it ends on the oldest and sentVr holds its
					// failing result.
					for (int i = signature.ArchiveTimestamps.Count - 1; i >= 0; i--)
					{
						lastAts = signature.ArchiveTimestamps[i];

						// Validate the timestamp as a CadesSignature, stopping at the last valid one
						sentVr = lastAts.EncapsulatedTimestamp.ValidateSignature(lastAts.EncapsulatedTimestamp.Signers.First(), policy.ArchiveTimestampPolicy);

						if (sentVr.IsValid)
						{
							break;
						}
					}

					if (sentVr != null && !sentVr.IsValid)
					{
						throw new InvalidArchiveOperationException("The last timestamp in the signature is not valid and adding a new"
							+ " archive timestamp now can lead to information loss", new ValidationException(sentVr));
					}

					// The previous timestamp is refreshed before the new imprint is computed, so
					// the new timestamp covers the updated revocation data.
					this.updateTimestampReferencesAndValues(lastAts, sentVr);
				}

				// The imprint is computed after the update above, and the same transformation is
				// later recorded with the new timestamp so verifiers can rebuild it.
				byte[] messageImprint = XadesQualifyingProperties.EncodeArchiveTimestampMessageImprint(signature.SignatureElement, signature.SignedXml, transformation, this.namespaceManager, null);

				// Get a new timestamp from the requester for the message imprint
				DigestAlgorithm alg = policy.DigestAlgorithms.First();
				DigestAlgorithmAndValue messageImprintDigest = new DigestAlgorithmAndValue(alg, alg.ComputeHash(messageImprint));
				tempTimestamp = requester.GetTimestamp(messageImprintDigest);

				// The timestamp has already been obtained when this check rejects it; it is
				// discarded.
				if (!ignoreSameTsSigner && tsaCerts.Contains(tempTimestamp.Signers.First().SigningCertificate))
				{
					// The temp timestamp has the same signer as one of the previous timestamps
					throw new InvalidArchiveOperationException("The archive timestamp can't be signed by the same TSA that signed the previous one");
				}

				// Edit the timestamp (a CAdES signature) and adjust the references and values
				CadesSignatureEditor cse = CadesSignatureEditor.Open(tempTimestamp);
				// Adds the timestamp's own validation references and values so it carries what
				// later validation needs.
				cse.AdjustReferencesAndValues(tempTimestamp.Signers.First(), policy.ArchiveTimestampPolicy);

				CadesTimestamp newTs = cse.GetSignature() as CadesTimestamp; // get final signature

				// Embed the final timestamp into the XmlSignature passed as argument
				XadesQualifyingProperties.AddArchiveTimestampProperty(signature.UnsignedSignaturePropertiesElement, newTs, transformation);

				// return the encoded XML
				return XmlUtil.EncodeXml(signature.SignatureElement.OwnerDocument);
			}
			catch (InvalidArchiveOperationException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Error in extendArchiving");
				throw;
			}
		}

		/// <summary>
		/// Removes only the first match; a missing node is not an error.
		/// </summary>
		private void selectAndRemoveNode(XmlElement element, string xpathSelect)
		{
			// From the unsigned signature properties
			XmlNode node = element.SelectSingleNode(xpathSelect, this.namespaceManager);
			if (node != null)
			{
				node.ParentNode.RemoveChild(node);
			}
		}

		private void updateRevocationValues(XmlSignature signature, IEnumerable<UsedRevocationValues> usedRevocationValues)
		{
			// Delete the old xades:RevocationValues node
			this.selectAndRemoveNode(signature.UnsignedSignaturePropertiesElement, String.Format("./xades:{0}", XmlNames.Xades.RevocationValues));

			// Add the xades:RevocationValues node
			XadesQualifyingProperties.AddRevocationValues(signature.UnsignedSignaturePropertiesElement, usedRevocationValues);
		}

		private void updateCompleteRevocationRefs(XmlSignature signature, IEnumerable<UsedRevocationValues> usedRevocationValues, DigestAlgorithm digestAlgorithm)
		{
			// Delete the old xades:CompleteRevocationRefs node
			this.selectAndRemoveNode(signature.UnsignedSignaturePropertiesElement, String.Format("./xades:{0}", XmlNames.Xades.CompleteRevocationRefs));

			// Add the xades:CompleteRevocationRefs node
			XadesQualifyingProperties.AddCompleteRevocationRefs(signature.UnsignedSignaturePropertiesElement, usedRevocationValues, digestAlgorithm);
		}

		/// <summary>
		/// The XML element is rewritten only when validation used a CRL or OCSP response not
		/// already embedded in the timestamp signer.
		/// </summary>
		private void updateTimestampReferencesAndValues(XadesTimestamp timestamp, ValidationResults vr)
		{
			CadesSignerInfo signer = timestamp.EncapsulatedTimestamp.Signers.First();
			// Work only if CRL or OCSPs were used in the validation
			if (!vr.GetAllUsedCrls().Any(c => !signer.RevocationValues.Crls.Contains(c)) &&
				!vr.GetAllUsedOcsps().Any(o => !signer.RevocationValues.Ocsps.Contains(o)))
			{
				// No new CRLs or OCSPs from previous validation, ignore the updating
				Logger.Info("Not updating previous timestamps, no new CRLs or OCSPs used in validation");
				return;
			}

			// Edit the timestamp (a CAdES signature) and adjust the references and values
			CadesSignatureEditor tse = CadesSignatureEditor.Open(timestamp.EncapsulatedTimestamp);
			// The digest algorithm of the existing signer is kept for the new references.
			tse.UpdateReferencesAndValues(tse.Signature.Signers.First(), vr, signer.DigestAlgorithm);

			// Update the timestamp element value
			CadesTimestamp newTimestamp = tse.GetSignature() as CadesTimestamp;
			// Throws if the timestamp element has no EncapsulatedTimeStamp child.
			timestamp.TimestampElement.SelectSingleNode(
				String.Format("./xades:{0}", XmlNames.Xades.EncapsulatedTimeStamp), this.namespaceManager)
				.InnerText = Convert.ToBase64String(newTimestamp.EncodedValue);
		}

	}

	/// <summary>
	/// Groups the signatures of a same signed entity.
	/// </summary>
	public class XmlSignedEntity
	{
		private XmlSignedEntityTypes type;
		private XmlElement element;
		private List<XmlSignature> signatures;

		/// <summary>
		/// The signatures are copied into a new list, so later changes to the source sequence do
		/// not affect this entity.
		/// </summary>
		internal XmlSignedEntity(XmlSignedEntityTypes type, XmlElement element, IEnumerable<XmlSignature> signatures)
		{
			this.Type = type;
			this.setElement(element);
			this.setSignatures(new List<XmlSignature>(signatures));
		}

		/// <summary>
		/// Entity signature type
		/// </summary>
		public XmlSignedEntityTypes Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		/// <summary>
		/// Signed element
		/// </summary>
		public XmlElement Element
		{
			get { return this.element; }
		}

		private void setElement(XmlElement value)
		{
			this.element = value;
		}

		/// <summary>
		/// All signatures of the same element and of the same type
		/// </summary>
		public List<XmlSignature> Signatures
		{
			get { return this.signatures; }
		}

		private void setSignatures(List<XmlSignature> value)
		{
			this.signatures = value;
		}

		/// <summary>
		/// Validates all signatures of this entity.
		/// </summary>
		/// <param name="policy">Policy used for the validation.</param>
		/// <param name="dateReference">Date reference.</param>
		/// <returns>A dictionary mapping each signature of this entity with its validation results object.</returns>
		public Dictionary<XmlSignature, ValidationResults> ValidateAllSignatures(XmlPolicySpec policy, DateTimeOffset? dateReference = null)
		{
			// A single policy is wrapped so every signature is validated with it.
			return this.ValidateAllSignatures((IXmlPolicyMapperBySignature)new XmlStaticPolicyMapper(policy), dateReference);
		}

		/// <summary>
		/// Validates all signatures of this entity.
		/// </summary>
		/// <param name="policyMapper">Policy policyMapper used to obtain a policy for each individual signature during validation.</param>
		/// <param name="dateReference">Date reference.</param>
		/// <returns>A dictionary mapping each signature of this entity with its validation results object.</returns>
		public Dictionary<XmlSignature, ValidationResults> ValidateAllSignatures(IXmlPolicyMapper policyMapper, DateTimeOffset? dateReference = null)
		{
			return this.ValidateAllSignatures(new XmlPolicyMapperBySignatureFromSimpleMapper(policyMapper), dateReference);
		}

		/// <summary>
		/// Validates all signatures of this entity.
		/// </summary>
		/// <param name="policyMapper">Policy policyMapper used to obtain a policy for each individual signature during validation.</param>
		/// <param name="dateReference">Date reference.</param>
		/// <returns>A dictionary mapping each signature of this entity with its validation results object.</returns>
		public Dictionary<XmlSignature, ValidationResults> ValidateAllSignatures(IXmlPolicyMapperBySignature policyMapper, DateTimeOffset? dateReference = null)
		{
			Dictionary<XmlSignature, ValidationResults> signerValidationResults = new Dictionary<XmlSignature, ValidationResults>();

			foreach (XmlSignature signature in this.Signatures)
			{
				// Signatures are dictionary keys, so duplicates in the list leave one entry with
				// the last result.
				signerValidationResults[signature] = signature.Validate(policyMapper, dateReference);
			}

			return signerValidationResults;
		}
	}
}
