/*
 * Builds and reads the XAdES qualifying properties of an XML signature, and computes the byte
 * sequences that XAdES timestamps are taken over. The Add methods append elements to a
 * caller-supplied parent and return the new element, so the caller nests them: Create, then
 * AddSignedProperties, then the signed and unsigned property groups. The Get methods do the
 * reverse with XPath queries through a namespace manager that must map the "xades" and "xdsig"
 * prefixes. The Encode methods collect canonicalized pieces of the signature in a fixed order; a
 * verifier must gather the same elements in the same order to get the same imprint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Melsano.Pki.Cades;
using CX509 = Org.BouncyCastle.Asn1.X509;

namespace Melsano.Pki.Xml {

	internal static class XadesQualifyingProperties {

		/// <summary>
		/// Creates the element in the owner document and attaches it as the last child, so siblings
		/// appear in call order. The prefix is used only when usePrefix is true; otherwise the
		/// element gets no prefix and only the namespace URI.
		/// </summary>
		private static XmlElement appendChild(XmlElement node, XmlName name, bool usePrefix = false) {
			var child = node.OwnerDocument.CreateElement(usePrefix ? name.Prefix : null, name.LocalName, name.Namespace);
			node.AppendChild(child);
			return child;
		}

		/// <summary>
		/// Writes a certificate identifier: a CertDigest holding the digest of the certificate's
		/// encoded bytes under h, then an IssuerSerial holding the issuer name and serial number.
		/// getCertId reads this shape back.
		/// </summary>
		private static void addCertIdType(XmlElement node, Certificate cert, DigestAlgorithm h) {
			XmlElement digestNode = appendChild(node, XmlNames.Xades.CertDigest);
			XmlElement issuerSerialNode = appendChild(node, XmlNames.Xades.IssuerSerial);

			byte[] certHash = h.ComputeHash(cert.EncodedValue);
			addDigestAlgAndValueType(digestNode, new DigestAlgorithmAndValue(h, certHash));
			addX509IssuerSerialType(issuerSerialNode, cert);
		}

		/// <summary>
		/// Emits a DigestMethod element whose Algorithm attribute is the algorithm's XML URI,
		/// followed by a DigestValue element holding the base64 digest. getDigestAlgorithmAndValue
		/// expects exactly these two children.
		/// </summary>
		private static void addDigestAlgAndValueType(XmlElement node, DigestAlgorithmAndValue dav) {
			string href = dav.Algorithm.XmlUri;
			string digestValue = Convert.ToBase64String(dav.Value);

			XmlElement dm = appendChild(node, XmlNames.XmlDSig.DigestMethod);
			dm.SetAttribute(XmlNames.Attributes.Algorithm, href);

			XmlElement dv = appendChild(node, XmlNames.XmlDSig.DigestValue);
			dv.InnerText = digestValue;
		}

		/// <summary>
		/// Always writes the OID in URN form with the qualifier attribute set to OidAsUrn. A
		/// Description child is added only for a non-empty description. getObjectIdentifier
		/// recognises this form and strips the 8-character "urn:oid:" prefix when reading.
		/// </summary>
		private static void addObjectIdentifierType(XmlElement node, string oidValue, string description = null) {
			XmlElement idNode = appendChild(node, XmlNames.Xades.Identifier);
			idNode.InnerText = "urn:oid:" + oidValue;
			idNode.SetAttribute(XmlNames.Attributes.Qualifier, XmlNames.Attributes.OidAsUrn);
			if (!string.IsNullOrEmpty(description)) {
				appendChild(node, XmlNames.Xades.Description).InnerText = description;
			}
		}

		/// <summary>
		/// The issuer name is written with ToString(true), and getIssuerSerial parses it back with
		/// an X509Name created with its first argument true, so the two sides use the same name
		/// ordering. The serial is written as a decimal string.
		/// </summary>
		private static void addX509IssuerSerialType(XmlElement node, Certificate cert) {
			appendChild(node, XmlNames.XmlDSig.X509IssuerName).InnerText = cert.IssuerDN.ToString(true);
			appendChild(node, XmlNames.XmlDSig.X509SerialNumber).InnerText = cert.SerialNumber.ToString();
		}

		/// <summary>
		/// Appends one EncapsulatedX509Certificate per certificate, in enumeration order, each
		/// holding the base64 of the encoded certificate.
		/// </summary>
		private static void addCertificateValuesType(XmlElement node, IEnumerable<Certificate> certificates) {
			foreach (Certificate c in certificates) {
				appendChild(node, XmlNames.Xades.EncapsulatedX509Certificate).InnerText = Convert.ToBase64String(c.EncodedValue);
			}
		}

		private static void addEncapsulatedTimeStamp(XmlElement node, CadesTimestamp timestamp, XmlTransformation transformation) {
			// timestamps should not be defined in the context of the signature they pertain to,
			// otherwise the XML digital signature would have to be made before the timestamp, which would invalidate
			// the validation of the signature... therefore, the only transformation allowed is, at most, 
			// the canonicalization method
			appendChild(node, XmlNames.XmlDSig.CanonicalizationMethod).SetAttribute(XmlNames.Attributes.Algorithm, transformation.Uri);
			appendChild(node, XmlNames.Xades.EncapsulatedTimeStamp).InnerText = Convert.ToBase64String(timestamp.EncodedValue);
		}

		/// <summary>
		/// Issuer and IssueTime are always written. Number is added only when the CRL carries a CRL
		/// number, so readers must treat it as optional.
		/// </summary>
		private static void addCrlIdentifier(XmlElement node, Crl crl) {
			appendChild(node, XmlNames.Xades.Issuer).InnerText = crl.IssuerName.ToString(true);
			appendChild(node, XmlNames.Xades.IssueTime).InnerText = crl.ThisUpdate.ToXmlDateTime();
			if (crl.CrlNumber.HasValue) {
				appendChild(node, XmlNames.Xades.Number).InnerText = crl.CrlNumber.ToString();
			}
		}

		/// <summary>
		/// The digest covers the CRL's full encoded bytes. The digest part comes before the
		/// CRLIdentifier part, and getCrlReference looks both up by name.
		/// </summary>
		private static void addCrlRef(XmlElement node, Crl crl, DigestAlgorithm h) {
			byte[] crlHash = h.ComputeHash(crl.EncodedValue);
			addDigestAlgAndValueType(appendChild(node, XmlNames.Xades.DigestAlgAndValue), new DigestAlgorithmAndValue(h, crlHash));
			addCrlIdentifier(appendChild(node, XmlNames.Xades.CRLIdentifier), crl);
		}

		/// <summary>
		/// Digests the encoded OCSP value, then writes an OCSPIdentifier. Its ProducedAt text is
		/// taken from the ThisUpdate value of the Ocsp object.
		/// </summary>
		private static void addOcspRef(XmlElement node, Ocsp ocsp, DigestAlgorithm h) {
			byte[] ocspHash = h.ComputeHash(ocsp.GetEncodedValue());
			addDigestAlgAndValueType(appendChild(node, XmlNames.Xades.DigestAlgAndValue), new DigestAlgorithmAndValue(h, ocspHash));
			var ocspIdentifier = appendChild(node, XmlNames.Xades.OCSPIdentifier);
			appendChild(ocspIdentifier, XmlNames.Xades.ProducedAt).InnerText = ocsp.ThisUpdate.ToXmlDateTime();
			var responderId = appendChild(ocspIdentifier, XmlNames.Xades.ResponderID);
			// ResponderID is an ASN.1 CHOICE: explicit tag 1 carries the responder's name and tag
			// 2 the key hash. Those map to ByName and ByKey, and any other tag writes neither
			// child.
			var tagged = (Asn1TaggedObject)BasicOcspResponse.GetInstance(ocsp.GetAsn1Encodable()).TbsResponseData.ResponderID.ToAsn1Object();
			// Tag 1 is decoded as an explicitly tagged X.509 name and written with the same
			// ordering flag as other names in this class, so getOcspReference can parse it back
			// into IssuerName.
			if (tagged.TagNo == 1) {
				var name = Name.GetInstance(X509Name.GetInstance(tagged, true));
				appendChild(responderId, XmlNames.Xades.ByName).InnerText = name.ToString(true);
			} else if (tagged.TagNo == 2) {
				// Tag 2 holds an octet string with the key hash, written as base64;
				// getOcspReference decodes it into KeyIdentifier.
				var keyIdentifier = Convert.ToBase64String(Asn1OctetString.GetInstance(tagged, true).GetOctets());
				appendChild(responderId, XmlNames.Xades.ByKey).InnerText = keyIdentifier;
			}
		}

		/// <summary>
		/// Splits an Identifier into either an OID or a URI, never both, plus an optional
		/// description. All three outputs stay null when no Identifier child exists.
		/// </summary>
		private static void getObjectIdentifier(XmlNode reference, XmlNamespaceManager ns, out string oidValue, out string uriValue, out string description) {
			oidValue = null;
			uriValue = null;
			description = null;

			XmlNode idNode = reference.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.Identifier), ns);
			if (idNode == null) {
				return;
			}
			string qualifier = idNode.Attributes[XmlNames.Attributes.Qualifier]?.Value;
			if (qualifier != null) {
				if (qualifier == XmlNames.Attributes.OidAsUrn) {
					oidValue = idNode.InnerText.Substring(8);
				} else {
					uriValue = idNode.InnerText;
				}
			} else {
				// Without a qualifier the text is tested against a case-insensitive urn:oid
				// pattern. On a match the first 8 characters are dropped as with the qualifier;
				// otherwise the text is kept only if it parses as a Uri.
				if (System.Text.RegularExpressions.Regex.IsMatch(idNode.InnerText, "urn:oid:([0-2])((\\.0)|(\\.[1-9][0-9]*))*", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
					oidValue = idNode.InnerText.Substring(8);
				} else {
					// check whether it's a valid URI
					try {
						new Uri(idNode.InnerText);
						uriValue = idNode.InnerText;
					} catch {
						// The value is only logged, so the caller gets null for both oid and uri
						// and carries on.
						Logger.Warning("qualifying property {0} is not an OID nor a valid URI", idNode.InnerText);
					}
				}
			}

			XmlNode descrNode = reference.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.Description), ns);
			if (descrNode != null) {
				description = descrNode.InnerText;
			}
		}

		/// <summary>
		/// Both the CertDigest and the IssuerSerial parts are optional. A missing part leaves the
		/// matching fields of the returned reference unset rather than failing the whole reference.
		/// </summary>
		private static CertificateReference getCertId(XmlNode certIdNode, XmlNamespaceManager ns) {
			CertificateReference certRef = new CertificateReference();

			XmlNode certDigestNode = certIdNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.CertDigest), ns);
			if (certDigestNode != null) {
				// A CertDigest without a DigestMethod Algorithm attribute or DigestValue text
				// makes getDigestAlgorithmAndValue throw, and the exception passes up to the
				// caller.
				DigestAlgorithmAndValue dav = getDigestAlgorithmAndValue((XmlElement)certDigestNode, ns);
				certRef.HashAlgorithm = dav.Algorithm;
				certRef.HashValue = dav.Value;
			}

			XmlNode issuerSerialNode = certIdNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.IssuerSerial), ns);
			if (issuerSerialNode != null) {
				Name issuerName;
				BigInteger? serialNumber;
				getIssuerSerial(issuerSerialNode, ns, out issuerName, out serialNumber);

				// The issuer is kept both as a Name and wrapped as a single-entry GeneralNames.
				var generalName = new CX509.GeneralName(issuerName.Asn1Object);
				var issuer = GeneralNames.GetInstance(new CX509.GeneralNames(generalName));

				certRef.Issuer = issuer;
				certRef.IssuerName = issuerName;
				certRef.SerialNumber = serialNumber;
			}
			return certRef;
		}

		/// <summary>
		/// X509IssuerName is required here: if it is absent the node lookup returns null and
		/// reading its text throws. A serial that is not a valid integer does not throw and leaves
		/// serialNumber null.
		/// </summary>
		private static void getIssuerSerial(XmlNode issuerSerialNode, XmlNamespaceManager ns, out Name issuerName, out BigInteger? serialNumber) {
			issuerName = null;
			serialNumber = null;
			XmlNode issuerNameNode = issuerSerialNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.XmlDSig.X509IssuerName), ns);
			issuerName = Name.GetInstance(new X509Name(true, issuerNameNode.InnerText));

			BigInteger serialNumberBi;
			if (BigInteger.TryParse(issuerSerialNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.XmlDSig.X509SerialNumber), ns).InnerText, out serialNumberBi)) {
				serialNumber = serialNumberBi;
			}
		}

		/// <summary>
		/// Both DigestMethod with an Algorithm attribute and a non-empty DigestValue are mandatory;
		/// if either is missing a generic exception is thrown.
		/// </summary>
		private static DigestAlgorithmAndValue getDigestAlgorithmAndValue(XmlNode node, XmlNamespaceManager ns, bool allowUnknownAlgorithm = false) {
			XmlNode dmNode = node.SelectSingleNode(string.Format("./xades:{0}", XmlNames.XmlDSig.DigestMethod), ns);
			XmlNode dvNode = node.SelectSingleNode(string.Format("./xades:{0}", XmlNames.XmlDSig.DigestValue), ns);
			if (dmNode == null || dmNode.Attributes[XmlNames.Attributes.Algorithm] == null ||
				dvNode == null || string.IsNullOrEmpty(dvNode.InnerText)) {
				throw new Exception("Invalid xml signature");
			}

			string algUri = dmNode.Attributes[XmlNames.Attributes.Algorithm]?.Value;
			DigestAlgorithm algorithm = null;
			try {
				// A URI that is not a known XML digest URI rethrows unless allowUnknownAlgorithm
				// is set. In this class only GetSignaturePolicyIdentifier passes true, and the
				// fallback then looks the same string up as an algorithm name.
				algorithm = DigestAlgorithm.GetInstanceByXmlUri(algUri);
			} catch {
				if (!allowUnknownAlgorithm) {
					throw;
				}
				// in some rare cases, the algorithm URI is not an actual XML URI, but just its name, which should
				// be weird, but it is what it is
				algorithm = DigestAlgorithm.GetInstanceByName(algUri);
			}
			byte[] value = XmlUtil.FromBase64(dvNode.InnerText);

			return new DigestAlgorithmAndValue(algorithm, value);
		}

		/// <summary>
		/// Each entry that fails to decode is logged and left out, so the list can be shorter than
		/// the number of nodes found.
		/// </summary>
		private static List<PKCertificate> getCertificateValuesType(XmlNode node, XmlNamespaceManager ns) {
			var certs = new List<PKCertificate>();

			var certValueNodes = node.SelectNodes(string.Format("./xdsig:{0}", XmlNames.Xades.EncapsulatedX509Certificate), ns);
			if (certValueNodes != null) {
				foreach (XmlNode certValueNode in certValueNodes) {
					try {
						var cert = PKCertificate.Decode(XmlUtil.FromBase64(certValueNode.InnerText));
						certs.Add(cert);
					} catch (Exception ex) {
						Logger.Warning(ex, "error processing EncapsulatedX509Certificate");
					}
				}
			}

			return certs;
		}

		/// <summary>
		/// The DigestAlgAndValue child is required: without it getDigestAlgorithmAndValue receives
		/// null and fails. The CRLIdentifier block is optional, but once present its Issuer and
		/// IssueTime must exist and parse.
		/// </summary>
		private static CrlReference getCrlReference(XmlNode crlRefNode, XmlNamespaceManager ns) {
			CrlReference reference = new CrlReference();
			DigestAlgorithmAndValue ref1Value = getDigestAlgorithmAndValue(crlRefNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.DigestAlgAndValue), ns), ns);
			reference.HashAlgorithm = ref1Value.Algorithm;
			reference.HashValue = ref1Value.Value;

			XmlNode crlIdentifierNode = crlRefNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.CRLIdentifier), ns);

			if (crlIdentifierNode != null) {
				XmlNode issuerNode = crlIdentifierNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.Issuer), ns);
				reference.Issuer = Name.GetInstance(new X509Name(true, issuerNode.InnerText));

				XmlNode issueTimeNode = crlIdentifierNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.IssueTime), ns);
				// IssueTime is parsed as text into a DateTimeOffset. A value that does not parse
				// throws, and nothing in this method catches it.
				reference.IssuedTime = DateTimeOffset.Parse(issueTimeNode.InnerText);

				XmlNode numberNode = crlIdentifierNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.Number), ns);
				if (numberNode != null) {
					reference.Number = BigInteger.Parse(numberNode.InnerText);
				}
			}

			return reference;
		}

		/// <summary>
		/// Mirrors getCrlReference: the digest part is required and the OCSPIdentifier part is
		/// optional. Inside it, ProducedAt is required, while the two ResponderID forms are each
		/// read if present.
		/// </summary>
		private static OcspReference getOcspReference(XmlNode ocspRefNode, XmlNamespaceManager ns) {
			OcspReference reference = new OcspReference();
			DigestAlgorithmAndValue ref1Value = getDigestAlgorithmAndValue(ocspRefNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.DigestAlgAndValue), ns), ns);
			reference.HashAlgorithm = ref1Value.Algorithm;
			reference.HashValue = ref1Value.Value;

			XmlNode ocspIdentifierNode = ocspRefNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.OCSPIdentifier), ns);
			if (ocspIdentifierNode != null) {
				XmlNode producedAtNode = ocspIdentifierNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.ProducedAt), ns);
				reference.IssuedTime = DateTimeOffset.Parse(producedAtNode.InnerText);

				XmlNode responderIdNode = ocspIdentifierNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.ResponderID), ns);
				if (responderIdNode != null) {
					XmlNode byKeyNode = responderIdNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.ByKey), ns);
					if (byKeyNode != null) {
						reference.KeyIdentifier = XmlUtil.FromBase64(byKeyNode.InnerText);
					}
					XmlNode byNameNode = responderIdNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.ByName), ns);
					if (byNameNode != null) {
						reference.IssuerName = Name.GetInstance(new X509Name(true, byNameNode.InnerText));
					}
				}
			}
			return reference;
		}

		/// <summary>
		/// Returns an empty list for a null node list. Entries that getXadesTimestamp cannot read
		/// come back as null and are dropped, so callers see only decodable timestamps.
		/// </summary>
		private static List<XadesTimestamp> getXadesTimestamps(XmlNodeList timestampNodes, XmlNamespaceManager ns) {
			var timestamps = new List<XadesTimestamp>();
			if (timestampNodes == null) {
				return timestamps;
			}
			foreach (var tsNode in timestampNodes) {
				XadesTimestamp sigAndRef = getXadesTimestamp((XmlElement)tsNode, ns);
				if (sigAndRef != null) {
					timestamps.Add(sigAndRef);
				}
			}
			return timestamps;
		}

		/// <summary>
		/// Uses exclusive canonicalization unless the element has a CanonicalizationMethod with an
		/// Algorithm attribute, in which case that URI selects the method.
		/// </summary>
		private static XadesTimestamp getXadesTimestamp(XmlElement timestampNode, XmlNamespaceManager ns) {
			XmlTransformation canonicalization = XmlTransformation.ExclusiveC14N;
			XmlElement canonicalizationMethod = (XmlElement)timestampNode.SelectSingleNode(
					string.Format("xdsig:{0}[@{1}]", XmlNames.XmlDSig.CanonicalizationMethod, XmlNames.Attributes.Algorithm), ns);
			if (canonicalizationMethod != null) {
				canonicalization = XmlTransformation.GetInstanceByUri(canonicalizationMethod.GetAttribute(XmlNames.Attributes.Algorithm));
			}
			XmlNode encapsulatedTimestampNode = timestampNode
					.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.EncapsulatedTimeStamp), ns);
			// Returns null both when EncapsulatedTimeStamp is missing and when its content fails
			// to decode or open; the failure case is logged with the raw text.
			try {
				if (encapsulatedTimestampNode != null) {
					var timestamp = CadesTimestamp.Open(XmlUtil.FromBase64(encapsulatedTimestampNode.InnerText));
					return new XadesTimestamp(canonicalization, timestamp, timestampNode);
				}
			} catch {
				Logger.Warning("timestamp is unreadable: " + encapsulatedTimestampNode.InnerText);
			}
			return null;
		}

		/// <summary>
		/// The Target attribute is "#" followed by the given identifier, and
		/// GetQualifyingPropertiesElement finds the element by that same value, so both calls must
		/// be given the same string. The new element is not attached to the document.
		/// </summary>
		public static XmlElement Create(XmlDocument doc, string userAgent) {
			XmlElement child = doc.CreateElement(null, XmlNames.Xades.QualifyingProperties.LocalName, XmlNames.Xades.QualifyingProperties.Namespace);
			child.SetAttribute("Target", "#" + userAgent);
			return child;
		}

		/// <summary>
		/// The Id set here is the value a signature reference can point to in order to cover these
		/// properties.
		/// </summary>
		public static XmlElement AddSignedProperties(XmlElement node, string id) {
			var signedPropertiesNode = appendChild(node, XmlNames.Xades.SignedProperties);
			signedPropertiesNode.SetAttribute("Id", id);
			return signedPropertiesNode;
		}

		public static XmlElement AddSignedSignatureProperties(XmlElement node) {
			return appendChild(node, XmlNames.Xades.SignedSignatureProperties);
		}

		public static XmlElement AddSignedDataObjectProperties(XmlElement node) {
			return appendChild(node, XmlNames.Xades.SignedDataObjectProperties);
		}

		/// <summary>
		/// None and CertificateAuthoritiesOnly add nothing and return null. Any other level writes
		/// a Cert for the signer. WholeChain also follows the Issuer links until one is null: a
		/// leaf issued by an intermediate issued by a root gives three Cert entries in that order.
		/// </summary>
		public static XmlElement AddSigningCertificate(XmlElement node, PKCertificate subjectCert, InclusionLevel inclusionLevel, DigestAlgorithm h) {
			if (inclusionLevel == InclusionLevel.None || inclusionLevel == InclusionLevel.CertificateAuthoritiesOnly) {
				return null;
			}

			var scChild = appendChild(node, XmlNames.Xades.SigningCertificate);
			var certChild = appendChild(scChild, XmlNames.Xades.Cert);
			addCertIdType(certChild, subjectCert, h);

			if (inclusionLevel == InclusionLevel.WholeChain) {
				PKCertificate cert = subjectCert.Issuer;
				while (cert != null) {
					var certChildi = appendChild(scChild, XmlNames.Xades.Cert);
					addCertIdType(certChildi, cert, h);
					cert = cert.Issuer;
				}
			}

			return scChild;
		}

		/// <summary>
		/// Returns null, not an empty list, when the node or its SigningCertificate child is
		/// missing. Callers can therefore tell "no property" apart from "property with no Cert
		/// entries".
		/// </summary>
		public static List<CertificateReference> GetSigningCertificateReferences(XmlNode node, XmlNamespaceManager ns) {
			if (node == null) {
				return null;
			}
			XmlNode sigNode = node.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.SigningCertificate), ns);
			if (sigNode == null) {
				return null;
			}

			var references = new List<CertificateReference>();
			var certIdNodes = sigNode.SelectNodes(string.Format("./xades:{0}", XmlNames.Xades.Cert), ns);
			foreach (XmlNode certIdNode in certIdNodes) {
				references.Add(getCertId(certIdNode, ns));
			}
			return references;
		}

		/// <summary>
		/// With no time given, the current time from PkiTimeProvider is written, in the format
		/// produced by ToXmlDateTime.
		/// </summary>
		public static XmlElement AddSigningTime(XmlElement elem, DateTimeOffset? signingTime = null) {
			if (!signingTime.HasValue) {
				signingTime = PkiTimeProvider.Now;
			}
			var node = appendChild(elem, XmlNames.Xades.SigningTime);
			node.InnerText = signingTime.Value.ToXmlDateTime();
			return node;
		}

		/// <summary>
		/// A missing or unparsable SigningTime both yield null; the unparsable case is logged, not
		/// thrown.
		/// </summary>
		public static DateTimeOffset? GetSigningTime(XmlElement elem, XmlNamespaceManager ns) {
			XmlNode node = elem.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.SigningTime), ns);
			if (node != null) {
				try {
					return DateTimeOffset.Parse(node.InnerText);
				} catch {
					Logger.Warning("Invalid XAdES SigningTime: {0}", node.InnerText);
				}
			}
			return null;
		}

		/// <summary>
		/// Builds SignaturePolicyIdentifier, then SignaturePolicyId with SigPolicyId (OID in URN
		/// form), SigPolicyHash and a SigPolicyQualifiers chain ending in SPURI with the policy
		/// URI. The chain is added after the hash, so it follows it in document order.
		/// </summary>
		public static XmlElement AddSignaturePolicyIdentifier(XmlElement node, XmlPolicyIdentifier spi) {
			var parent = appendChild(node, XmlNames.Xades.SignaturePolicyIdentifier);
			var spidChild = appendChild(parent, XmlNames.Xades.SignaturePolicyId);
			var sigPolicyIdChild = appendChild(spidChild, XmlNames.Xades.SigPolicyId);
			var sigHashChild = appendChild(spidChild, XmlNames.Xades.SigPolicyHash);

			addObjectIdentifierType(sigPolicyIdChild, spi.SigPolicyId);
			addDigestAlgAndValueType(sigHashChild, spi.SigPolicyHash);

			XmlUtil
				.CreateAndAppendChild(spidChild, XmlNames.Xades.SigPolicyQualifiers)
				.CreateAndAppendChild(XmlNames.Xades.SigPolicyQualifier)
				.CreateAndAppendChild(XmlNames.Xades.SPURI)
				.InnerText = spi.SigPolicyUri;

			return parent;
		}

		/// <summary>
		/// Returns null when the node, the SignaturePolicyIdentifier or its SignaturePolicyId child
		/// is missing. The object created before the last check is then discarded.
		/// </summary>
		public static XmlPolicyIdentifier GetSignaturePolicyIdentifier(XmlElement node, XmlNamespaceManager ns) {
			if (node == null) {
				return null;
			}
			XmlNode polIdNode = node.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.SignaturePolicyIdentifier), ns);
			if (polIdNode == null) {
				return null;
			}

			var sigPolicyIdentifier = new XmlPolicyIdentifier();

			XmlNode sigPolicyIdNode = polIdNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.SignaturePolicyId), ns);
			if (sigPolicyIdNode == null) {
				return null;
			}

			XmlNode sigPolicyIdNode2 = sigPolicyIdNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.SigPolicyId), ns);
			if (sigPolicyIdNode2 != null) {
				string oid, uri, descr;
				getObjectIdentifier(sigPolicyIdNode2, ns, out oid, out uri, out descr);
				sigPolicyIdentifier.SigPolicyId = oid;
				sigPolicyIdentifier.SigPolicyUri = uri;
			}
			// The URI comes from the identifier when that identifier is in URI form. Only
			// otherwise is it looked up as an SPURI element directly under SignaturePolicyId, and
			// it stays null if none is found there.
			if (sigPolicyIdentifier.SigPolicyUri == null) {
				XmlNode spuriNode = sigPolicyIdNode.SelectSingleNode(string.Format("./xdsig:{0}", XmlNames.Xades.SPURI), ns);
				sigPolicyIdentifier.SigPolicyUri = spuriNode?.InnerText;
			}

			XmlNode sigPolicyHashNode = sigPolicyIdNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.SigPolicyHash), ns);
			if (sigPolicyHashNode != null) {
				// The policy hash is the one lookup in this class that tolerates an algorithm
				// given by name instead of XML URI.
				sigPolicyIdentifier.SigPolicyHash = getDigestAlgorithmAndValue(sigPolicyHashNode, ns, true);
			}

			return sigPolicyIdentifier;
		}

		/// <summary>
		/// A null commitment type throws. The element always ends with AllSignedDataObjects, so the
		/// commitment applies to every signed data object rather than a chosen subset.
		/// </summary>
		public static XmlElement AddCommitmentType(XmlElement node, CommitmentType commitmentType) {
			if (commitmentType == null) {
				throw new ArgumentNullException("type");
			}

			var commitmentTypeNode = appendChild(node, XmlNames.Xades.CommitmentTypeIndication);
			var commitmentTypeIdNode = appendChild(commitmentTypeNode, XmlNames.Xades.CommitmentTypeId);
			addObjectIdentifierType(commitmentTypeIdNode, commitmentType.Oid, commitmentType.Description);
			appendChild(commitmentTypeNode, XmlNames.Xades.AllSignedDataObjects);

			return commitmentTypeNode;
		}

		/// <summary>
		/// Only the OID form and description are used to rebuild the commitment type. An identifier
		/// in URI form produces a null OID passed to CommitmentType.GetInstance.
		/// </summary>
		public static CommitmentType GetCommitmentType(XmlElement node, XmlNamespaceManager ns) {
			XmlNode ctNode = node.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.CommitmentTypeIndication), ns);
			if (ctNode == null) {
				return null;
			}

			XmlNode ctIdNode = ctNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.CommitmentTypeId), ns);
			if (ctIdNode != null) {
				string oid, uri, descr;
				getObjectIdentifier(ctIdNode, ns, out oid, out uri, out descr);
				return CommitmentType.GetInstance(oid, descr);
			}

			return null;
		}

		/// <summary>
		/// Null or empty arguments throw ArgumentNullException. ObjectReference is "#" plus the
		/// given id, and the mimeType argument is written as the text of the Description child.
		/// </summary>
		public static XmlElement AddDataObjectFormat(XmlElement node, string mimeType, string objectReference) {
			if (string.IsNullOrEmpty(mimeType)) {
				throw new ArgumentNullException("mimeType");
			}
			if (string.IsNullOrEmpty(objectReference)) {
				throw new ArgumentNullException("objectReference");
			}
			var child = appendChild(node, XmlNames.Xades.DataObjectFormat);
			child.SetAttribute(XmlNames.Attributes.ObjectReference, "#" + objectReference);

			var mimeTypeChild = appendChild(child, XmlNames.Xades.Description);
			mimeTypeChild.InnerText = mimeType;

			return child;
		}

		/// <summary>
		/// Reads only the first DataObjectFormat. Each of Description, MimeType and
		/// ObjectIdentifier is optional and left null when absent; a URI-form ObjectIdentifier
		/// leaves Oid null.
		/// </summary>
		public static DataObjectFormat GetDataObjectFormat(XmlElement node, XmlNamespaceManager ns) {
			XmlNode dofNode = node.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.DataObjectFormat), ns);
			if (dofNode == null) {
				return null;
			}

			string objReference = dofNode.Attributes[XmlNames.Attributes.ObjectReference]?.Value;
			string description = dofNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.Description), ns)?.InnerText;
			string mimeType = dofNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.MimeType), ns)?.InnerText;
			XmlNode objIdNode = dofNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.ObjectIdentifier), ns);
			string oid = null;
			if (objIdNode != null) {
				string uri, descr;
				getObjectIdentifier(objIdNode, ns, out oid, out uri, out descr);
			}

			return new DataObjectFormat {
				Description = description,
				MimeType = mimeType,
				Oid = oid,
				ObjectReference = objReference
			};
		}

		public static XmlElement AddUnsignedProperties(XmlElement node) {
			return appendChild(node, XmlNames.Xades.UnsignedProperties);
		}

		/// <summary>
		/// Matches only a QualifyingProperties child whose Target equals "#" plus userAgent,
		/// mirroring Create. It returns null when none matches.
		/// </summary>
		public static XmlElement GetQualifyingPropertiesElement(XmlElement signerNode, string userAgent, XmlNamespaceManager ns) {
			return (XmlElement)signerNode.SelectSingleNode(
				string.Format("./xdsig:{0}[@Target='#{1}']",
					XmlNames.Xades.QualifyingProperties,
					userAgent),
				ns);
		}

		/// <summary>
		/// The element is created but not attached; the caller must append it where the unsigned
		/// signature properties belong.
		/// </summary>
		public static XmlElement CreateUnsignedSignatureProperties(XmlElement node) {
			return node.OwnerDocument.CreateElement(XmlNames.Xades.UnsignedSignatureProperties.LocalName, XmlNames.Xades.UnsignedSignatureProperties.Namespace);
		}

		/// <summary>
		/// The signature timestamp imprint is the canonical bytes of the SignatureValue element
		/// alone. A signature without SignatureValue throws.
		/// </summary>
		public static byte[] EncodeSignatureTimestampMessageImprint(XmlElement signatureNode, XmlTransformation c14nMethod, XmlNamespaceManager ns) {
			XmlNode signatureValueNode = signatureNode.SelectSingleNode(string.Format("./xdsig:{0}", XmlNames.XmlDSig.SignatureValue), ns);
			if (signatureValueNode == null) {
				throw new Exception("Invalid xml signature");
			}
			return getCanonicalizedContent(signatureValueNode, c14nMethod, ns);
		}

		/// <summary>
		/// Appends a SignatureTimeStamp holding the canonicalization URI and the encoded timestamp;
		/// the same c14n method must be used when building the imprint.
		/// </summary>
		public static XmlElement AddSignatureTimestampProperty(XmlElement elem, CadesTimestamp timestamp, XmlTransformation c14nMethod) {
			var node = appendChild(elem, XmlNames.Xades.SignatureTimeStamp);
			addEncapsulatedTimeStamp(node, timestamp, c14nMethod);
			return node;
		}

		public static List<XadesTimestamp> GetSignatureTimestamps(XmlElement elem, XmlNamespaceManager ns) {
			var timestampNodes = elem.SelectNodes(string.Format("./xades:{0}", XmlNames.Xades.SignatureTimeStamp), ns);
			return getXadesTimestamps(timestampNodes, ns);
		}

		/// <summary>
		/// Writes CompleteCertificateRefs/CertRefs with one Cert per certificate, in enumeration
		/// order. Each digest uses h, the same algorithm for every entry.
		/// </summary>
		public static XmlElement AddCompleteCertificateRefs(XmlElement node, IEnumerable<Certificate> certificates, DigestAlgorithm h) {
			var child = appendChild(node, XmlNames.Xades.CompleteCertificateRefs);
			var crc = appendChild(child, XmlNames.Xades.CertRefs);
			foreach (Certificate cert in certificates) {
				var certChild = appendChild(crc, XmlNames.Xades.Cert);
				addCertIdType(certChild, cert, h);
			}
			return child;
		}

		/// <summary>
		/// Reads X509Certificate children in document order. One that fails to decode is logged and
		/// skipped, so the result may omit entries but is never null.
		/// </summary>
		public static List<PKCertificate> GetCertificatesFromX509Data(XmlElement elem, XmlNamespaceManager ns) {
			var certificates = new List<PKCertificate>();

			var x509CertificateNodes = elem.SelectNodes(string.Format("./xdsig:{0}", XmlNames.XmlDSig.X509Certificate), ns);
			if (x509CertificateNodes == null) {
				return certificates;
			}

			// loop through all certificates
			foreach (XmlNode certNode in x509CertificateNodes) {
				try {
					var cert = PKCertificate.Decode(XmlUtil.FromBase64(certNode.InnerText));
					certificates.Add(cert);
				} catch {
					// it should not happen, but, if it does, we don't throw, it's just some certificate
					// in the chain we're skipping
					Logger.Warning("error processing X509Data");
				}
			}
			return certificates;
		}

		/// <summary>
		/// Returns an empty list, never null, when CompleteCertificateRefs or CertRefs is missing.
		/// A Cert entry that throws while being read is logged and skipped.
		/// </summary>
		public static List<CertificateReference> GetCompleteCertificateReferences(XmlElement node, XmlNamespaceManager ns) {
			var certReferences = new List<CertificateReference>();

			XmlNode completeCertRefsNode = node.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.CompleteCertificateRefs), ns);
			if (completeCertRefsNode == null) {
				return certReferences;
			}

			XmlNode certRefsNode = completeCertRefsNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.CertRefs), ns);

			if (certRefsNode == null) {
				return certReferences;
			}

			var certIdNodes = certRefsNode.SelectNodes(string.Format("./xades:{0}", XmlNames.Xades.Cert), ns);
			foreach (XmlElement certIdNode in certIdNodes) {
				try {
					certReferences.Add(getCertId(certIdNode, ns));
				} catch (Exception ex) {
					Logger.Warning(ex, "error processing CertificateReference ");
				}
			}

			return certReferences;
		}

		/// <summary>
		/// Appends CertificateValues with the base64 of each certificate's encoded bytes.
		/// </summary>
		public static XmlElement AddCertificateValues(XmlElement elem, IEnumerable<Certificate> certificates) {
			var node = appendChild(elem, XmlNames.Xades.CertificateValues);
			addCertificateValuesType(node, certificates);
			return node;
		}

		/// <summary>
		/// A null element or a missing CertificateValues child both give an empty list.
		/// </summary>
		public static List<PKCertificate> GetCertificateValues(XmlElement elem, XmlNamespaceManager ns) {
			if (elem == null) {
				return new List<PKCertificate>();
			}
			var certValuesNode = elem.SelectSingleNode(string.Format("./xdsig:{0}", XmlNames.Xades.CertificateValues), ns);
			if (certValuesNode == null) {
				return new List<PKCertificate>();
			}
			return getCertificateValuesType(certValuesNode, ns);
		}

		/// <summary>
		/// crlRefs and ocspRefs stay null unless some entry reports CRLs or OCSP responses through
		/// ListAny. The inner loops only append into a container when its list has items, and they
		/// rely on that same check having created the container.
		/// </summary>
		public static XmlElement AddCompleteRevocationRefs(XmlElement node, IEnumerable<UsedRevocationValues> allRevocationValues, DigestAlgorithm h) {
			var child = appendChild(node, XmlNames.Xades.CompleteRevocationRefs);
			XmlElement crlRefs = null;
			XmlElement ocspRefs = null;
			if (allRevocationValues.Any(x => x.UsedCrls.ListAny())) {
				crlRefs = appendChild(child, XmlNames.Xades.CRLRefs);
			}
			if (allRevocationValues.Any(x => x.UsedOcsps.ListAny())) {
				ocspRefs = appendChild(child, XmlNames.Xades.OCSPRefs);
			}

			// Refs from all entries go into the same two containers, in entry order, so CRLRefs
			// and OCSPRefs each hold a flat list.
			foreach (var revocationValues in allRevocationValues) {
				foreach (Crl crl in revocationValues.UsedCrls) {
					var crlRef = appendChild(crlRefs, XmlNames.Xades.CRLRef);
					addCrlRef(crlRef, crl, h);
				}
				foreach (Ocsp ocsp in revocationValues.UsedOcsps) {
					var ocspRef = appendChild(ocspRefs, XmlNames.Xades.OCSPRef);
					addOcspRef(ocspRef, ocsp, h);
				}
			}
			return child;
		}

		/// <summary>
		/// Same container logic as AddCompleteRevocationRefs, but each item is written as its
		/// base64 encoded value instead of a digest reference.
		/// </summary>
		public static XmlElement AddRevocationValues(XmlElement node, IEnumerable<UsedRevocationValues> allRevocationValues) {
			var child = appendChild(node, XmlNames.Xades.RevocationValues);
			XmlElement crlValues = null;
			XmlElement ocspValues = null;
			if (allRevocationValues.Any(x => x.UsedCrls.ListAny())) {
				crlValues = appendChild(child, XmlNames.Xades.CRLValues);
			}
			if (allRevocationValues.Any(x => x.UsedOcsps.ListAny())) {
				ocspValues = appendChild(child, XmlNames.Xades.OCSPValues);
			}
			
			foreach (var revocationValues in allRevocationValues) {
				foreach (Crl crl in revocationValues.UsedCrls) {
					var crlValue = appendChild(crlValues, XmlNames.Xades.EncapsulatedCRLValue);
					crlValue.InnerText = Convert.ToBase64String(crl.EncodedValue);
				}
				foreach (Ocsp ocsp in revocationValues.UsedOcsps) {
					var ocspValue = appendChild(ocspValues, XmlNames.Xades.EncapsulatedOCSPValue);
					ocspValue.InnerText = Convert.ToBase64String(ocsp.GetEncodedValue());
				}
			}
			return child;
		}

		/// <summary>
		/// A missing CompleteRevocationRefs gives an empty result. Unlike the value readers below,
		/// a malformed CRLRef or OCSPRef is not caught and its exception passes to the caller.
		/// </summary>
		public static CompleteRevocationReferences GetRevocationReferences(XmlElement node, XmlNamespaceManager ns) {
			var references = new CompleteRevocationReferences();

			XmlNode completeRefsNode = node.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.CompleteRevocationRefs), ns);
			if (completeRefsNode == null) {
				return references;
			}
			XmlNode crlRefsNode = completeRefsNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.CRLRefs), ns);
			if (crlRefsNode != null) {
				var crlRefNodes = crlRefsNode.SelectNodes(string.Format("./xades:{0}", XmlNames.Xades.CRLRef), ns);
				foreach (XmlNode crlRefNode in crlRefNodes) {
					references.CrlReferences.Add(getCrlReference(crlRefNode, ns));
				}
			}
			XmlNode ocspRefsNode = completeRefsNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.OCSPRefs), ns);
			if (ocspRefsNode != null) {
				var ocspRefNodes = ocspRefsNode.SelectNodes(string.Format("./xades:{0}", XmlNames.Xades.OCSPRef), ns);
				foreach (XmlNode ocspRefNode in ocspRefNodes) {
					references.OcspReferences.Add(getOcspReference(ocspRefNode, ns));
				}
			}

			return references;
		}

		/// <summary>
		/// Each encapsulated CRL or OCSP value that fails to decode is logged and skipped. A
		/// missing RevocationValues, CRLValues or OCSPValues gives empty collections.
		/// </summary>
		public static RevocationValues GetRevocationValues(XmlElement node, XmlNamespaceManager ns) {
			var values = new RevocationValues();

			XmlNode revocationValuesNode = node.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.RevocationValues), ns);
			if (revocationValuesNode == null) {
				return values;
			}
			XmlNode crlValuesNode = revocationValuesNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.CRLValues), ns);
			if (crlValuesNode != null) {
				var crlValueNodes = crlValuesNode.SelectNodes(string.Format("./xades:{0}", XmlNames.Xades.EncapsulatedCRLValue), ns);
				foreach (XmlNode crlValueNode in crlValueNodes) {
					try {
						values.Crls.Add(Crl.Decode(XmlUtil.FromBase64(crlValueNode.InnerText)));
					} catch {
						Logger.Warning("error processing EncapsulatedCRLValue");
					}
				}
			}
			XmlNode ocspValuesNode = revocationValuesNode.SelectSingleNode(string.Format("./xades:{0}", XmlNames.Xades.OCSPValues), ns);
			if (ocspValuesNode != null) {
				var ocspValueNodes = ocspValuesNode.SelectNodes(string.Format("./xades:{0}", XmlNames.Xades.EncapsulatedOCSPValue), ns);
				foreach (XmlNode ocspValueNode in ocspValueNodes) {
					try {
						// Each OCSP value is parsed as a full OcspResponse, and GetOcsp then pulls
						// out the response for the Ocsp list.
						var ocspResponse = OcspResponse.GetInstance(XmlUtil.FromBase64(ocspValueNode.InnerText));
						values.Ocsps.Add(ocspResponse.GetOcsp());
					} catch {
						Logger.Warning("error processing EncapsulatedOCSPValue");
					}
				}
			}

			return values;
		}

		public static byte[] EncodeSigAndRefsTimestampMessageImprint(XmlElement signatureNode, XmlTransformation c14nMethod, XmlNamespaceManager ns) {
			byte[] serialized = null;
			using (var ms = new System.IO.MemoryStream()) {

				// 6.3.5 SigAndRefsTimeStamp unsigned property                                            
				// This property shall be an unsigned property. It is named SigAndRefsTimeStamp. Its value is 
				// computed over the XML element <ds:SignatureValue> and all the XML elements specified 
				// above for indication (3) of 6.2.2.

				serialized = getCanonicalizedContent(signatureNode.SelectSingleNode(
					string.Format("./xdsig:{0}", XmlNames.XmlDSig.SignatureValue), ns), c14nMethod, ns);
				// SignatureValue goes first; the selected properties are appended after it.
				ms.Write(serialized, 0, serialized.Length);

				// 6.2 Incorporation of unsigned properties                                               
				// The addition of a time-stamp after the signature and reference certificates and 
				// revocation data allows the unsigned properties to provide long term validation. The 
				// servers where they are stored may modify their physical format but this modification 
				// shall also include a time-stamp.
				// 6.2.2 Use of SigAndRefsTimestamp                                                      
				// The SigAndRefsTimestamp is defined (6.3.5), in order to protect the integrity of the 
				// signature itself and the references to certificates and revocation data. It is an unsigned 
				// property that can be used when the addition of other unsigned properties requires new 
				// time-stamping. The addition of a SigAndRefsTimestamp timestamps the items listed below:
				//      - the complete set of unsigned properties that precede it, if they are in their original 
				//        state (see last paragraph of 6.2), in addition to the XML element 
				//        <ds:SignatureValue>;
				// (1) (“signed” properties are included implicitly because there exists a reference to 
				// them in the <ds: SignedInfo> element)
				// Some unsigned properties may also be timestamped imprinting database files containing 
				// revocation information when the revocation values of the RevocationValues element have 
				// been obtained from a database at a particular time.
				// Establishing timestamps on the signature allows further addition of unsigned properties 
				// without the necessity to update the most recent timestamp.
				
				var sigPropertyNames = new List<string> {
					XmlNames.Xades.SignatureTimeStamp.LocalName,
					XmlNames.Xades.CompleteCertificateRefs.LocalName,
					XmlNames.Xades.CompleteRevocationRefs.LocalName,
					XmlNames.Xades.AttributeCertificateRefs.LocalName,
					XmlNames.Xades.AttributeRevocationRefs.LocalName,
				};

				// Walks the selected nodes in document order. It stops at the first one named
				// SigAndRefsTimeStamp, so only properties before it count, and keeps only those
				// whose local name is in the list.
				var unsignedPropertiesNodes = signatureNode.SelectNodes(
						string.Format("xades:{0}", XmlNames.Xades.UnsignedSignatureProperties), ns);
				foreach (XmlElement e in unsignedPropertiesNodes) {
					if (e.LocalName == XmlNames.Xades.SigAndRefsTimeStamp.LocalName) {
						break;
					}
					if (sigPropertyNames.Contains(e.LocalName)) {
						serialized = getCanonicalizedContent(e, c14nMethod, ns);
						ms.Write(serialized, 0, serialized.Length);
					}
				}

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Appends SigAndRefsTimeStamp with its canonicalization method and encoded timestamp, in
		/// the same shape as the other timestamp properties.
		/// </summary>
		public static XmlElement AddSigAndRefsTimestampProperty(XmlElement elem, CadesTimestamp timestamp, XmlTransformation c14nMethod) {
			var node = appendChild(elem, XmlNames.Xades.SigAndRefsTimeStamp);
			addEncapsulatedTimeStamp(node, timestamp, c14nMethod);
			return node;
		}

		/// <summary>
		/// Returns only readable SigAndRefsTimeStamp entries; unreadable ones are dropped by
		/// getXadesTimestamps.
		/// </summary>
		public static List<XadesTimestamp> GetSignAndRefsTimestamps(XmlElement elem, XmlNamespaceManager ns) {
			var timestampNodes = elem.SelectNodes(string.Format("./xades:{0}", XmlNames.Xades.SigAndRefsTimeStamp), ns);
			return getXadesTimestamps(timestampNodes, ns);
		}

		/// <summary>
		/// Builds the archive timestamp imprint in this order: referenced data, SignedInfo,
		/// SignatureValue, KeyInfo, the selected unsigned properties, then the Object contents.
		/// Reordering any step changes the bytes, so a verifier must follow the same sequence.
		/// </summary>
		public static byte[] EncodeArchiveTimestampMessageImprint(XmlElement signatureNode, ExtendedSignedXml signedXml, XmlTransformation c14nMethod, XmlNamespaceManager ns, XadesTimestamp prevArchiveTimestamp = null) {
			byte[] serialized = null;
			var doc = signatureNode.OwnerDocument;
			using (var ms = new System.IO.MemoryStream()) {

				// 6.5.2 Use of ArchiveTimestamp                                                          
				// This new timestamp is used afterwards to extend the validity of previous structures, 
				// including previous ArchiveTimestamp properties and the cryptographic materials they 
				// protect.

				// - the documents referenced by the ds:Reference elements in the ds:SignedInfo element,
				//   whose digests must match the signed ones
				foreach (System.Security.Cryptography.Xml.Reference e in signedXml.Signature.SignedInfo.References) {
					// Each reference's data is canonicalized again and digested with that
					// reference's own method. A mismatch with the signed DigestValue aborts with
					// CryptographicException, so the imprint is never built over data that differs
					// from what was signed.
					serialized = XmlUtil.GetCanonicalReferenceBytes(signedXml, doc, e, ns, false, true);
					var digest = DigestAlgorithm.GetInstanceByXmlUri(e.DigestMethod).ComputeHash(serialized);
					if (!digest.ByteArraySequenceEqual(e.DigestValue)) {
						throw new CryptographicException("Original file hash differ from signed file hash: " + e.Uri+ "(need to save the original file - unsigned)");
					}
					ms.Write(serialized, 0, serialized.Length);
				}

				//  - the element <ds:SignedInfo>;
				serialized = getCanonicalizedContent(signatureNode.SelectSingleNode(
					string.Format("./xdsig:{0}", XmlNames.XmlDSig.SignedInfo), ns), c14nMethod, ns);
				ms.Write(serialized, 0, serialized.Length);

				//  - the <ds:SignatureValue>;
				serialized = getCanonicalizedContent(signatureNode.SelectSingleNode(
					string.Format("./xdsig:{0}", XmlNames.XmlDSig.SignatureValue), ns), c14nMethod, ns);
				ms.Write(serialized, 0, serialized.Length);

				//  - the <ds:KeyInfo>;
				serialized = getCanonicalizedContent(signatureNode.SelectSingleNode(
					string.Format("./xdsig:{0}", XmlNames.XmlDSig.KeyInfo), ns), c14nMethod, ns);
				ms.Write(serialized, 0, serialized.Length);

				//  - all unsigned properties elements with an earlier value of Target 
				//    than this ArchiveTimestamp
				var unsignedPropertiesNodes = signatureNode.SelectNodes(
						string.Format("xades:{0}", XmlNames.Xades.UnsignedSignatureProperties), ns);
				// Every selected node is included except ArchiveTimeStamp nodes whose generation
				// time is equal to or later than prevArchiveTimestamp's. With no previous
				// timestamp, or one that cannot be read (ts is null), the node is included.
				foreach (XmlElement e in unsignedPropertiesNodes) {
					if (prevArchiveTimestamp != null && e.LocalName == XmlNames.XadesV141.ArchiveTimeStamp.LocalName) {
						// skip archive timestamps not older than the previous one
						var ts = getXadesTimestamp(e, ns);
						if (ts != null && ts.EncapsulatedTimestamp.TstInfo.GenTime >= prevArchiveTimestamp.EncapsulatedTimestamp.TstInfo.GenTime) {
							continue;
						}
					}
					serialized = getCanonicalizedContent(e, c14nMethod, ns);
					ms.Write(serialized, 0, serialized.Length);
				}

				//  - the contents of the <ds:Object> elements other than the qualifying properties,
				//    canonicalized with their own algorithm when they state one
				var objectNodes = signatureNode.SelectNodes(
						string.Format("xdsig:{0}/*[not(self::xades:{1})]", XmlNames.XmlDSig.Object, XmlNames.Xades.QualifyingProperties), ns);
				foreach (XmlNode objNode in objectNodes) {
					var objC14nMethod = c14nMethod;
					// A child that is a Canonicalization element with a non-empty Algorithm
					// attribute is canonicalized with that method instead of c14nMethod.
					if (objNode.LocalName == XmlNames.XmlDSig.Canonicalization.LocalName && objNode.NamespaceURI == XmlNames.XmlDSig.Canonicalization.Namespace) {
						var algorithmAttr = objNode.Attributes[XmlNames.Attributes.Algorithm];
						if (algorithmAttr != null && !string.IsNullOrEmpty(algorithmAttr.Value)) {
							objC14nMethod = XmlTransformation.GetInstanceByUri(algorithmAttr.Value);
						}
					}
					serialized = getCanonicalizedContent(objNode, objC14nMethod, ns);
					ms.Write(serialized, 0, serialized.Length);
				}

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Deep-copies the node into a new, empty document, so canonicalization works on that
		/// subtree alone, without its siblings. The ns argument is not used here.
		/// </summary>
		private static byte[] getCanonicalizedContent(XmlNode node, XmlTransformation c14nMethod, XmlNamespaceManager ns) {
			var doc = new XmlDocument { PreserveWhitespace = true };
			var importedNode = doc.ImportNode(node, true);
			return XmlUtil.GetCanonicalBytes(doc.AppendChild(importedNode), c14nMethod, null);
		}

		/// <summary>
		/// Adds the ArchiveTimeStamp from the version 1.4.1 namespace names, with the same inner
		/// layout as the other timestamps.
		/// </summary>
		public static XmlElement AddArchiveTimestampProperty(XmlElement elem, CadesTimestamp timestamp, XmlTransformation c14nMethod) {
			var node = appendChild(elem, XmlNames.XadesV141.ArchiveTimeStamp);
			addEncapsulatedTimeStamp(node, timestamp, c14nMethod);
			return node;
		}

		public static List<XadesTimestamp> GetArchiveTimestamps(XmlElement elem, XmlNamespaceManager ns) {
			var name = XmlNames.XadesV141.ArchiveTimeStamp.LocalName;
			var xpath = 
					string.Format("xades:*[starts-with(substring(local-name(), string-length(local-name()) - {0} + 1), '{1}')]", name.Length, name);
			var timestampNodes = elem.SelectNodes(xpath, ns);
			return getXadesTimestamps(timestampNodes, ns);
		}
	}
}
