/*
 * Implements sign-xml: reads an XML file and a certificate with key, signs either the whole
 * document or only the element named by -eid under an XML signature policy, and writes the signed
 * XML to the second path. The policy lookup decides whether timestamping applies, and the signer
 * is configured fully before ComputeSignature.
 */
using System.Collections.Generic;
using Melsano.WebPki.CommonApi;
using System.IO;
using System.Text;
using Melsano.Pki;
using Melsano.Pki.Xml;
using Melsano.PkiExpress;
using Melsano.PkiExpress.Attributes;
using StringResources;

namespace Melsano.PkiExpress.Commands {
	internal class SignXmlCommand : Command<SignXmlCommandOptions, SignXmlCommandResult> {

		public SignXmlCommand() { }

		public override string Name {
			get { return "sign-xml"; }
		}

		public override string Description {
			get { return "Assina um documento XML."; }
		}

		/// <summary>
		/// Exactly two arguments, the input and output paths.
		/// </summary>
		public override int MinArguments { get { return 2; } }

		public override int? MaxArguments { get { return 2; } }

		public override IEnumerable<string> Syntax {
			get {
				return new List<string>() {
					"Uso: " + Name + " <arq-xml> <arq-assinado> [<opções>]",
					string.Empty,
					StringTable.GetString(487311976),
					"<arq-xml>            Caminho do arquivo XML a ser assinado.",
					"<arq-assinado>       Caminho do arquivo XML assinado a ser gerado.",
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487295005),
					StringTable.GetString(487294748),
					string.Empty,
					Constants.CertStoreOptionsWithThumb,
					string.Empty,
					Constants.XmlSignaturePolicyOptions,
					string.Empty,
					Constants.TsaOptions
				};
			}
		}

		protected override SignXmlCommandResult Execute(List<string> arguments, SignXmlCommandOptions options) {
			string inputFilePath = arguments[0], outputFilePath = arguments[1];
			Util.ConfigureTimeouts(options);

			byte[] inputXmlFileContent = Util.ReadFile(inputFilePath);
			PKCertificateWithKey cert = Util.GetCertificateWithKey(options);

			var arbitrator = Util.GetTrustArbitrator(options);
			bool td;
			// td reports whether the policy needs a timestamp; without it the requester stays
			// null.
			var policyMapper = Util.GetXmlPolicy(options.Policy, options.Offline, arbitrator, out td);
			var timestampRequester = td ? Util.GetTimestampRequester(options) : null;

			XmlSigner signer;
			// An empty or absent -eid signs the full document; otherwise only the element with
			// that id is signed.
			if (string.IsNullOrEmpty(options.ElementId)) {
				signer = new FullXmlSigner();
			} else {
				signer = new XmlElementSigner();
				((XmlElementSigner)signer).SetToSignElementId(options.ElementId);
			}
			// These setters are shared by both signer kinds through the XmlSigner base type.
			signer.SetXml(inputXmlFileContent);
			signer.SetSigningCertificate(cert);
			signer.SetPolicy(policyMapper);
			signer.SetTimestampRequester(timestampRequester);
			if (options.Offline) {
				Util.SetOfflineValidation(signer);
			}
			signer.ComputeSignature();
			byte[] signedXml = signer.GetSignedXml();

			// The output file is written only after signing returns, so an exception during
			// signing never reaches this write.
			File.WriteAllBytes(outputFilePath, signedXml);
			// The result carries the signer certificate as a model.
			return new SignXmlCommandResult() { Signer = ModelConversions.ToModel(cert.Certificate) };
		}

	}

	internal class SignXmlCommandOptions : CommonOptions {

		[ShortName("eid")]
		[LongName("element-id")]
		public string ElementId { get; set; }

	}

	internal class SignXmlCommandResult {

		public CertificateModel Signer { get; set; }

	}
}
