/*
 * Implements start-pades, the first half of a PAdES signature made with an external key: it reads
 * the PDF and a certificate file, sets up a PAdES signer with policy, optional timestamping and a
 * visual representation, and asks it for the bytes to sign. The prepared PDF bytes, certificate,
 * policy and TSA settings go into the transfer file, while the digest of the to-sign bytes, with
 * its algorithm name and OID, is returned to the caller. The visual representation follows the
 * same rules as in sign-pades.
 */
using System;
using Melsano.WebPki.CommonApi;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.PkiExpress;
using Melsano.PkiExpress.Attributes;
using Melsano.PkiExpress.Models;
using Newtonsoft.Json;
using StringResources;

namespace Melsano.PkiExpress.Commands {
	internal class StartPadesCommand : Command<StartPadesCommandOptions, ToSignHashResult> {

		public StartPadesCommand() { }

		public override string Name {
			get { return "start-pades"; }
		}

		public override string Description {
			get { return "Inicializa o processo de criação de assinatura PAdES com certificado para uso externo."; }

		}

		/// <summary>
		/// Exactly three arguments: PDF, certificate and transfer file paths; there is no -ow here.
		/// </summary>
		public override int MinArguments { get { return 3; } }

		public override int? MaxArguments { get { return 3; } }

		public override IEnumerable<string> Syntax {
			get { 
				return new List<string>() {
					"Uso: " + Name + " <arq-conteudo> <arq-cert> <arq-transferencia> [<opções>]",
					string.Empty,
					StringTable.GetString(487311976),
					"<arq-conteudo>    Caminho do arquivo PDF a ser assinado.",
					"<arq-cert>        Caminho do arquivo do certificado.",
					"<arq-transferencia>  Caminho do arquivo de transferência a ser gerado.",
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487297794),
					StringTable.GetString(487294748),
					string.Empty,
					Constants.PadesSignaturePolicyOptions,
					string.Empty,
					Constants.TsaOptions
				};
			}
		}

		protected override ToSignHashResult Execute(List<string> arguments, StartPadesCommandOptions options) {
			string inputPdfPath = arguments[0];
			string certFilePath = arguments[1];
			string transferFilePath = arguments[2];
			Util.ConfigureTimeouts(options);

			byte[] inputPdfContent = Util.ReadFile(inputPdfPath);
			// A public certificate suffices; the signer receives it without a key.
			PKCertificate cert = Util.ReadCertificateFile(certFilePath);

			var arbitrator = Util.GetTrustArbitrator(options);
			bool td;
			// td decides whether a timestamp requester is created; otherwise null is passed.
			var policyMapper = Util.GetPadesPolicy(options.Policy, options.Offline, arbitrator, out td);
			var timestampRequester = td ? Util.GetTimestampRequester(options) : null;
			
			PadesVisualRepresentation2 visualRepresentation;
			if (string.IsNullOrEmpty(options.VisualRep)) { // if no visual representation was specified, we use the default
				visualRepresentation = new PadesVisualRepresentation2() {
					Text = new PadesVisualText() {
						CustomText = "Assinado eletronicamente por " + cert.SubjectDisplayName,
						IncludeSigningTime = true
					},
					Position = PadesVisualAutoPositioning.GetFootnote(-1) // the last page (-1) in footnote
				};
			} else {
				byte[] visualRepJson = Util.ReadFile(options.VisualRep);
				PadesVisualRepresentationModel2 visualRepModel;
				try {
					// The JSON file is read as UTF-8, and any parse error becomes BadVisualRep
					// with the parser's message.
					visualRepModel = JsonConvert.DeserializeObject<PadesVisualRepresentationModel2>(Encoding.UTF8.GetString(visualRepJson));
				} catch (Exception e) {
					throw new CommandException("Erro ao deserializar JSON: " + e.Message, ReturnCodes.BadVisualRep);
				}
				// The conversion receives the plain certificate here, not a certificate with key.
				visualRepresentation = ModelConversions.ToEntity(visualRepModel, cert, options);
			}
			
			PadesSigner signer = new PadesSigner();
			signer.SetPdfToSign(inputPdfContent);
			signer.SetSigningCertificate(cert);
			signer.SetPolicy(policyMapper);
			signer.SetVisualRepresentation(visualRepresentation);
			signer.SetTimestampRequester(timestampRequester);
			if (options.Offline) {
				Util.SetOfflineValidation(signer);
			}
			SignatureAlgorithm signAlgorithm;
			byte[] plainPdfBytes;
			// Besides the to-sign bytes and the algorithm, the signer hands back the plain PDF
			// bytes, which are stored in the transfer data.
			byte[] bytesToSign = signer.GetToSignBytes(out signAlgorithm, out plainPdfBytes);
			// Hashed with the digest algorithm of the chosen signature algorithm; with SHA-256,
			// for example, this gives a 32-byte value.
			byte[] bytesHashToSign = signAlgorithm.DigestAlgorithm.ComputeHash(bytesToSign);

			var transferData = new TransferData() {
				Format = TransferData.Formats.Pades,
				Certificate = cert.EncodedValue,
				PkiTransferData = plainPdfBytes,
				Policy = options.Policy,
				TsaUrl = options.TsaUrl,
				TsaBasicAuth = options.TsaBasicAuth,
				TsaSSLThumbprint = options.TsaSSLThumbprint,
				TsaToken = options.TsaToken
			};
			double timeout;
			// An empty or unparsable timeout is skipped without error.
			if (!string.IsNullOrEmpty(options.TimestampRequestTimeout) &&
					double.TryParse(options.TimestampRequestTimeout, out timeout)) {
				transferData.TimestampRequestTimeout = timeout;
			}
			// The transfer file is written before the hash is returned.
			File.WriteAllBytes(transferFilePath, transferData.Encode());
			return new ToSignHashResult() {
				ToSignHash = bytesHashToSign,
				DigestAlgorithmName = signAlgorithm.DigestAlgorithm.Name,
				DigestAlgorithmOid = signAlgorithm.DigestAlgorithm.Oid
			};
		}
	}

	internal class StartPadesCommandOptions : CommonOptions {

		[LongName("visual-rep")]
		[ShortName("vr")]
		public string VisualRep { get; set; }

	}
}
