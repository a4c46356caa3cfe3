/*
 * Parses a trust service status list and validates it. Both decode paths keep the raw bytes and
 * call openXml, which finds the single SchemeInformation node, the provider list and the
 * ds:Signature node, and decodes the signer certificate. Scheme information and providers are
 * built from those cached nodes. Validate checks the update window, then verifies the XML
 * signature, retrying once on a reparse without preserved whitespace. It then merges in the signer
 * certificate's own validation results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using Melsano.Pki.Xml;
using Melsano.Pki.Tsl.Xml;

namespace Melsano.Pki.Tsl
{
	/// <summary>
	/// TSL object.
	/// </summary>
	internal class XmlTsl : TrustServiceListInfo
	{
		private XmlDocument xmlTsl;
		private XmlNode xmlTslSchemeInfo;
		private XmlNode xmlTrustServiceProviderList;
		private XmlNode xmlTslSignInfo;
		private XmlNamespaceManager nsmgr;
		/// <summary>
		/// Raw bytes of the list; GetEncoded returns them, and Validate reparses them for its
		/// second signature attempt.
		/// </summary>
		private byte[] encodedTsl;
		private PKCertificate signingCertificate;

		public override PKCertificate SigningCertificate {
			get {
				return this.signingCertificate;
			}
			protected set {
				this.signingCertificate = value;
			}
		}

		/// <summary>
		/// Decodes an encoded TSL.
		/// </summary>
		/// <param name="encoded">the encoded TSL</param>
		/// <returns>the decoded TSL</returns>
		public static XmlTsl Decode(byte[] encoded) {
			return new XmlTsl(encoded);
		}

		internal static XmlTsl Decode(XmlDocument xml) {
			return new XmlTsl(xml);
		}

		private XmlTsl(byte[] encoded) {
			using (MemoryStream tslStream = new MemoryStream(encoded)) {
				var tsl = new XmlDocument();
				tsl.PreserveWhitespace = true;
				try {
					// The bytes are stored before loading. Any failure in Load or openXml is
					// rethrown as InvalidDataException with the cause attached.
					this.encodedTsl = encoded;
					tsl.Load(tslStream);
					openXml(tsl);
					return;
				} catch (Exception ex) {
					throw new InvalidDataException("Could not open as xml", ex);
				}
			}
		}

		private XmlTsl(XmlDocument xml) {
			// The bytes come from OuterXml encoded with Encoding.Default, and Validate's retry
			// reparses these bytes rather than the given document.
			this.encodedTsl = System.Text.Encoding.Default.GetBytes(xml.OuterXml);
			openXml(xml);
		}

		private void openXml (XmlDocument tsl) {
			this.xmlTsl = tsl;
			this.nsmgr = TslNsManager.GetManager(tsl);
			// Exactly one SchemeInformation under the root is accepted; zero or several throw.
			XmlNodeList tslSchemeInfo = tsl.SelectNodes("TrustServiceStatusList/SchemeInformation", nsmgr);
			if (tslSchemeInfo.Count == 0) {
				throw new Exception("Invalid TSL: Missing SchemeInformation");
			}
			if (tslSchemeInfo.Count > 1) {
				throw new Exception("Invalid TSL: Too many SchemeInformation nodes");
			}

			this.xmlTslSchemeInfo = tslSchemeInfo[0];
			// These cached nodes feed getTrustServiceProviders and Validate. openXml runs again
			// during Validate's retry, which replaces them with nodes from the reparsed document.
			this.xmlTrustServiceProviderList = tsl.SelectSingleNode("TrustServiceStatusList/TrustServiceProviderList", nsmgr);
			this.xmlTslSignInfo = tsl.SelectSingleNode("TrustServiceStatusList/ds:Signature", nsmgr);

			XmlNode certificate = this.xmlTslSchemeInfo.SelectSingleNode("ds:KeyInfo/ds:X509Data/ds:X509Certificate", nsmgr);
			if (certificate == null) {
				throw new Exception ("Missing signer certificate");
			}
			// The signer certificate comes from the scheme information's KeyInfo, not from the
			// signature node, and decoding happens here, so a bad certificate fails construction.
			SigningCertificate = PKCertificate.Decode(XmlUtil.FromBase64(certificate.InnerText));

		}

		internal override byte[] GetEncoded() {
			return this.encodedTsl;
		}

		/// <summary>
		/// Validates this TSL against a set of options for the signer certificate validation.
		/// </summary>
		/// <param name="options">options for the signer certificate validation</param>
		/// <returns>the validation results</returns>
		public override ValidationResults Validate(CertificateValidationOptions options) {

			ValidationResults vr = new ValidationResults();

			DateTimeOffset now = PkiTimeProvider.Now;
			// The window check returns at the first failure, so a list outside
			// ThisUpdate..NextUpdate gets a single error and no signature or certificate checks.
			if (now < SchemeInfo.ThisUpdate) {
				vr.AddError(
					new ValidationItem(
						ValidationItemTypes.InvalidTsl,
						Language.GetString<TslMessageKeys>(TslMessageKeys.TslNotYetValid, new object[] { SchemeInfo.OperatorName.First().ToString() })
					)
				);
				return vr;
			}

			if (now > SchemeInfo.NextUpdate) {
				vr.AddError(
					new ValidationItem(
						ValidationItemTypes.InvalidTsl,
						Language.GetString<TslMessageKeys>(TslMessageKeys.TslExpired, new object[] { SchemeInfo.OperatorName.First().ToString() })
					)
				);
				return vr;
			}

			// The signature is configured with this.xmlTslSchemeInfo node. 
			var signedXml = new ExtendedSignedXml((XmlElement)this.xmlTslSchemeInfo);
			signedXml.LoadXml((XmlElement)this.xmlTslSignInfo);

			var cert2 = new X509Certificate2(this.SigningCertificate.EncodedValue);

			InternalUtil.ConfigureCsps();

			// We set onlySignatureAlgorithm to true because the TSL's signer certificate was not yet validated
			if (!signedXml.PkiCheckSignature(cert2, true)) {

				// The raw bytes are reparsed with PreserveWhitespace off and openXml rebinds every
				// cached node, so the second check runs on that parse. This also replaces the
				// instance's parsed state for later calls.
				using (MemoryStream ms = new MemoryStream(encodedTsl)) {

					this.xmlTsl = new XmlDocument();
					this.xmlTsl.PreserveWhitespace = false;

					try {
						this.xmlTsl.Load(ms);
						openXml(xmlTsl);
						// The signature is configured with this.xmlTslSchemeInfo node. 
						var signedXml2 = new ExtendedSignedXml((XmlElement)this.xmlTslSchemeInfo);
						signedXml2.LoadXml((XmlElement)this.xmlTslSignInfo);
						if (!signedXml2.PkiCheckSignature(cert2, true)) {
							vr.AddError(new ValidationItem(ValidationItemTypes.SignatureAlgorithmValidationFailed,
								Language.GetString<TslMessageKeys>(TslMessageKeys.InvalidTslSignature, new object[] { SchemeInfo.OperatorName.First().ToString() })
							));
							return vr;
						}
					} catch (Exception e) {
						Logger.Trace(e, "Error when trying to validate TSL");
						vr.AddError(new ValidationItem(ValidationItemTypes.SignatureAlgorithmValidationFailed,
							Language.GetString<TslMessageKeys>(TslMessageKeys.CouldNotValidateTslSignature, new object[] { SchemeInfo.OperatorName.First().ToString() } )
						));
					}
				}
			}

			// Validate the signer certificate.
			vr.MergeWith(this.SigningCertificate.Validate(options));

			// A successful first or second signature check also reaches this point, so every path
			// past the window check ends with the certificate's results merged in.
			return vr;
		}

		protected override SchemeInformation getSchemeInfo() {
			return new XmlSchemeInformation(this.xmlTslSchemeInfo);
		}

		protected override List<TrustServiceProvider> getTrustServiceProviders() {
			var trustList = new List<TrustServiceProvider>();
			// A provider whose constructor throws, for example on a missing TSPName, is logged and
			// skipped, so the remaining providers are still returned.
			foreach (var xmlTsp in this.xmlTrustServiceProviderList.SelectNodes("TrustServiceProvider", this.nsmgr)) {
				try {
					trustList.Add(new XmlTrustServiceProvider((XmlNode)xmlTsp));
				} catch (Exception e) {
					Logger.Info(e, "Warning: exception parsing TSP node, skipping...");
				}
			}
			return trustList;
		}
	}
}
