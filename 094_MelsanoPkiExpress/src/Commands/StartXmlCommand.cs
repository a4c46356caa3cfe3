/*
 * Runs the "start-xml" command, the first of two steps in an XML signature whose key is used
 * outside this program. It reads the XML file and the certificate, configures a signer for either
 * the whole document or one element, and computes the hash to be signed. Everything the completing
 * step needs (the library's transfer data, the certificate, the element id, the policy and the TSA
 * settings) is written to the transfer file. The hash and its digest algorithm are returned to the
 * caller.
 */
using System.Collections.Generic;
using System.IO;
using Melsano.Pki;
using Melsano.Pki.Xml;
using Melsano.PkiExpress.Attributes;

namespace Melsano.PkiExpress.Commands {
	/// <summary>
	/// First step of an XML signature with a key held outside (see complete-sig): like start-cades
	/// and start-pades, it writes the transfer file and returns the hash to be signed.
	/// </summary>
	internal class StartXmlCommand : Command<StartXmlCommandOptions, ToSignHashResult> {

		public override string Name {
			get { return "start-xml"; }
		}

		public override string Description {
			get { return "Inicializa o processo de criação de assinatura XML com certificado para uso externo."; }
		}

		/// <summary>
		/// Exactly three positional arguments are required: the XML file, the certificate file and
		/// the transfer file.
		/// </summary>
		public override int MinArguments { get { return 3; } }

		public override int? MaxArguments { get { return 3; } }

		public override IEnumerable<string> Syntax {
			get {
				return new List<string>() {
					"Uso: " + Name + " <arq-xml> <arq-cert> <arq-transferencia> [<opções>]",
					string.Empty,
					"<arq-xml>            Caminho do documento XML a ser assinado.",
					"<arq-cert>           Caminho do arquivo do certificado.",
					"<arq-transferencia>  Caminho do arquivo de transferência a ser gerado.",
					string.Empty,
					"-eid <id>, --element-id <id>   Assina somente o elemento com este id.",
					string.Empty,
					Constants.XmlSignaturePolicyOptions,
					string.Empty,
					Constants.TsaOptions
				};
			}
		}

		protected override ToSignHashResult Execute(List<string> arguments, StartXmlCommandOptions options) {
			string inputFilePath = arguments[0], certFilePath = arguments[1], transferFilePath = arguments[2];
			Util.ConfigureTimeouts(options);

			byte[] inputXmlFileContent = Util.ReadFile(inputFilePath);
			PKCertificate cert = Util.ReadCertificateFile(certFilePath);

			var arbitrator = Util.GetTrustArbitrator(options);
			bool td;
			// GetXmlPolicy reports through td whether a timestamp requester is built from the TSA
			// options. When it is false, no requester is set.
			var policyMapper = Util.GetXmlPolicy(options.Policy, options.Offline, arbitrator, out td);
			var timestampRequester = td ? Util.GetTimestampRequester(options) : null;

			XmlSigner signer;
			// Without an element id, the whole document is signed; with one, only the element
			// carrying that id is signed.
			if (string.IsNullOrEmpty(options.ElementId)) {
				signer = new FullXmlSigner();
			} else {
				var elementSigner = new XmlElementSigner();
				elementSigner.SetToSignElementId(options.ElementId);
				signer = elementSigner;
			}
			signer.SetXml(inputXmlFileContent);
			signer.SetSigningCertificate(cert);
			signer.SetPolicy(policyMapper);
			signer.SetTimestampRequester(timestampRequester);
			if (options.Offline) {
				Util.SetOfflineValidation(signer);
			}

			SignatureAlgorithm signAlgorithm;
			byte[] pkiTransferData;
			// pkiTransferData holds the state the library needs to finish this signature, so it is
			// stored in the transfer file next to the options.
			byte[] hashToSign = signer.GenerateToSignHash(out signAlgorithm, out pkiTransferData);

			var transferData = new TransferData() {
				Format = TransferData.Formats.Xml,
				Certificate = cert.EncodedValue,
				PkiTransferData = pkiTransferData,
				XmlElementId = options.ElementId,
				Policy = options.Policy,
				TsaUrl = options.TsaUrl,
				TsaBasicAuth = options.TsaBasicAuth,
				TsaSSLThumbprint = options.TsaSSLThumbprint,
				TsaToken = options.TsaToken
			};
			double timeout;
			// A timeout that is missing, or that double.TryParse cannot read under the current
			// culture, is left out without any error.
			if (!string.IsNullOrEmpty(options.TimestampRequestTimeout) &&
					double.TryParse(options.TimestampRequestTimeout, out timeout)) {
				transferData.TimestampRequestTimeout = timeout;
			}
			// An existing transfer file at this path is overwritten.
			File.WriteAllBytes(transferFilePath, transferData.Encode());

			return new ToSignHashResult() {
				ToSignHash = hashToSign,
				DigestAlgorithmName = signAlgorithm.DigestAlgorithm.Name,
				DigestAlgorithmOid = signAlgorithm.DigestAlgorithm.Oid
			};
		}
	}

	internal class StartXmlCommandOptions : CommonOptions {

		[ShortName("eid")]
		[LongName("element-id")]
		public string ElementId { get; set; }
	}
}
