/*
 * Implements the sign-cades command: reads the content file and a signing certificate with key,
 * builds a CAdES signer from the policy, trust and timestamp options, and writes the resulting
 * signature to the second path. When the input file is already CMS, it is co-signed instead of
 * treated as data, and an optional data file supplies the signed content. Options add detached
 * mode and the data file path, and the result reports the signer certificate.
 */
using System.Collections.Generic;
using Melsano.WebPki.CommonApi;
using System.IO;
using System.Text;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.PkiExpress;
using Melsano.PkiExpress.Attributes;
using StringResources;

namespace Melsano.PkiExpress.Commands {
	internal class SignCadesCommand : Command<SignCadesCommandOptions, SignCadesCommandResult> {

		public SignCadesCommand() { }

		public override string Name {
			get { return "sign-cades"; }
		}

		public override string Description {
			get { return "Cria uma assinatura CAdES encapsulada ou destacada."; }
		}

		public override int MinArguments { get { return 2; } }

		public override int? MaxArguments { get { return 2; } }

		public override IEnumerable<string> Syntax {
			get { 
				return new List<string>() {
					"Uso: " + Name + " <arq-conteudo> <arq-assinatura> [<opções>]",
					string.Empty,
					StringTable.GetString(487311976),
					"<arq-conteudo>       Caminho do arquivo cujo conteúdo será assinado.",
					"<arq-assinatura>     Caminho do arquivo da assinatura a ser gerada.",
					string.Empty,
					StringTable.GetString(487311684),
					"Pode ser especificada uma assinatura a ser co-assinada no <arq-conteudo>;",
					"neste caso, ambos o <arq-conteudo> e o <arq-assinatura> de entrada são",
					"apenas lidos.",
					StringTable.GetString(487294748),
					string.Empty,
					Constants.CertStoreOptionsWithThumb,
					string.Empty,
					Constants.CadesSignaturePolicyOptions,
					string.Empty,
					Constants.TsaOptions
				};
			}
		}

		protected override SignCadesCommandResult Execute(List<string> arguments, SignCadesCommandOptions options) {
			string toSignFilePath = arguments[0], signatureFilePath = arguments[1];
			Util.ConfigureTimeouts(options);

			byte[] toSignFileContent = Util.ReadFile(toSignFilePath);
			PKCertificateWithKey cert = Util.GetCertificateWithKey(options);
			byte[] originalData = string.IsNullOrEmpty(options.DataFile) ? null : Util.ReadFile(options.DataFile);

			var arbitrator = Util.GetTrustArbitrator(options);
			bool td;
			// The policy lookup also reports through td whether a timestamp is needed; a requester
			// is only built in that case, and null is passed otherwise.
			var policyMapper = Util.GetCadesPolicy(options.Policy, options.Offline, arbitrator, out td);
			var timestampRequester = td ? Util.GetTimestampRequester(options) : null;

			CadesSigner signer = new CadesSigner();
			// A CMS input becomes the signature to co-sign, with the data file, if given, as the
			// signed content; any other input is the data itself.
			if (Util.IsCms(toSignFileContent)) {
				signer.SetSignatureToCoSign(toSignFileContent);
				if (originalData != null)
					signer.SetDataToSign(originalData);
			} else {
				signer.SetDataToSign(toSignFileContent);
			}
			signer.SetSigningCertificate(cert);
			signer.SetPolicy(policyMapper);
			signer.SetTimestampRequester(timestampRequester);
			// Only -det touches encapsulation; without it the signer's own setting stays in place.
			if (options.Detached)
				signer.SetEncapsulatedContent(false);
			if (options.Offline) {
				Util.SetOfflineValidation(signer);
			}
			// Runs after every setter so the signature reflects the full configuration.
			signer.ComputeSignature();
			byte[] signature = signer.GetSignature();

			File.WriteAllBytes(signatureFilePath, signature);
			return new SignCadesCommandResult() { Signer = ModelConversions.ToModel(cert.Certificate) };
		}

	}

	internal class SignCadesCommandOptions : CommonOptions {

		[ShortName("det")]
		public bool Detached { get; set; }

		[LongName("data-file")]
		[ShortName("df")]
		public string DataFile { get; set; }

	}

	internal class SignCadesCommandResult {

		public CertificateModel Signer { get; set; }

	}
}
