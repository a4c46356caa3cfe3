/*
 * Implements start-cades, the first half of a CAdES signature made with an external key: it reads
 * the content and a certificate file, prepares a CAdES signer and computes the bytes to sign and
 * their digest. The certificate, the to-sign bytes, the detached flag, the policy and the TSA
 * settings are encoded into the transfer file, and the digest with its algorithm name and OID is
 * returned for the external signer. Co-signing and the data file work as in sign-cades.
 */
using System.Collections.Generic;
using Melsano.WebPki.CommonApi;
using System.IO;
using System.Text;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.PkiExpress;
using Melsano.PkiExpress.Attributes;
using Newtonsoft.Json;
using StringResources;

namespace Melsano.PkiExpress.Commands {
	internal class StartCadesCommand : Command<StartCadesCommandOptions, ToSignHashResult> {

		public StartCadesCommand() { }

		public override string Name {
			get { return "start-cades"; }
		}

		public override string Description {
			get { return "Inicializa o processo de criação de assinatura CAdES com certificado A1 para uso externo."; }
		}

		/// <summary>
		/// Exactly three arguments: content, certificate and transfer file paths.
		/// </summary>
		public override int MinArguments { get { return 3; } }

		public override int? MaxArguments { get { return 3; } }

		public override IEnumerable<string> Syntax {
			get { 
				return new List<string>() {
					"Uso: " + Name + " <arq-conteudo> <arq-cert> <arq-transferencia> [<opções>]",
					string.Empty,
					StringTable.GetString(487311976),
					"<arq-conteudo>       Caminho do arquivo cujo conteúdo será assinado.",
					"<arq-cert>           Caminho do arquivo do certificado.",
					"<arq-transferencia>  Caminho do arquivo de transferência a ser gerado.",
					string.Empty,
					StringTable.GetString(487311684),
					"Pode ser especificada uma assinatura a ser co-assinada no <arq-conteudo>;",
					"neste caso, ambos o <arq-conteudo> e o <arq-assinatura> de entrada são",
					"apenas lidos.",
					StringTable.GetString(487294748),
					string.Empty,
					Constants.CadesSignaturePolicyOptions,
					string.Empty,
					Constants.TsaOptions
				};
			}
		}

		protected override ToSignHashResult Execute(List<string> arguments, StartCadesCommandOptions options) {
			string toSignFilePath = arguments[0], certFilePath = arguments[1], transferFilePath = arguments[2];
			Util.ConfigureTimeouts(options);

			byte[] toSignFileContent = Util.ReadFile(toSignFilePath);
			// Only the public certificate is read; no private key is needed at this stage.
			PKCertificate cert = Util.ReadCertificateFile(certFilePath);
			byte[] originalData = string.IsNullOrEmpty(options.DataFile) ? null : Util.ReadFile(options.DataFile);

			var arbitrator = Util.GetTrustArbitrator(options);
			bool td;
			var policyMapper = Util.GetCadesPolicy(options.Policy, options.Offline, arbitrator, out td);
			var timestampRequester = td ? Util.GetTimestampRequester(options) : null;

			CadesSigner signer = new CadesSigner();
			// A CMS input is co-signed, with the optional data file as content; any other input is
			// the data itself.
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
			if (options.Offline) {
				Util.SetOfflineValidation(signer);
			}
			SignatureAlgorithm signAlgorithm;
			// GenerateToSignBytes also reports the signature algorithm, whose digest algorithm
			// then hashes the to-sign bytes for the external signer.
			byte[] bytesToSign = signer.GenerateToSignBytes(out signAlgorithm);
			byte[] bytesHashToSign = signAlgorithm.DigestAlgorithm.ComputeHash(bytesToSign);

			// The transfer data keeps the raw to-sign bytes, not their hash, together with the
			// options that shaped the signer.
			var transferData = new TransferData() {
				Format = TransferData.Formats.Cades,
				Certificate = cert.EncodedValue,
				ToSignData = bytesToSign,
				Detached = options.Detached,
				Policy = options.Policy,
				TsaUrl = options.TsaUrl,
				TsaBasicAuth = options.TsaBasicAuth,
				TsaSSLThumbprint = options.TsaSSLThumbprint,
				TsaToken = options.TsaToken
			};
			double timeout;
			// A timeout that is empty or does not parse as a double is left unset instead of
			// failing; for example "30" sets 30, while "abc" is ignored.
			if (!string.IsNullOrEmpty(options.TimestampRequestTimeout) &&
					double.TryParse(options.TimestampRequestTimeout, out timeout)) {
				transferData.TimestampRequestTimeout = timeout;
			}
			File.WriteAllBytes(transferFilePath, transferData.Encode());
			return new ToSignHashResult() {
				ToSignHash = bytesHashToSign,
				DigestAlgorithmName = signAlgorithm.DigestAlgorithm.Name,
				DigestAlgorithmOid = signAlgorithm.DigestAlgorithm.Oid
			};
		}

	}

	internal class StartCadesCommandOptions : CommonOptions {

		[ShortName("det")]
		public bool Detached { get; set; }

		[ShortName("df")]
		[LongName("data-file")]
		public string DataFile { get; set; }
	}
}
