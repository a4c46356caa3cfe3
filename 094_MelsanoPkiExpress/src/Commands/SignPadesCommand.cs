/*
 * Implements sign-pades: signs a PDF with a certificate holding a key, under a PAdES policy with
 * optional timestamping, and writes the signed PDF either to a second path or over the input when
 * -ow is given. A visual representation comes from a JSON file named by -vr, or defaults to
 * footnote text on the last page naming the signer and the signing time. Inputs are checked before
 * the signer is configured, and the signer is configured completely before ComputeSignature runs.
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
	internal class SignPadesCommand : Command<SignPadesCommandOptions, SignPadesCommandResult> {
	
		public SignPadesCommand() { }

		public override string Name {
			get { return "sign-pades"; }
		}

		public override string Description {
			get { return "Adiciona uma assinatura PAdES em um arquivo PDF."; }
		}

		/// <summary>
		/// One or two arguments: the output path is optional because -ow can take its place.
		/// </summary>
		public override int MinArguments { get { return 1; } }

		public override int? MaxArguments { get { return 2; } }

		public override IEnumerable<string> Syntax {
			get { 
				return new List<string>() {
					"Uso: " + Name + " <arq-pdf> [<arq-assinado>] [<opções>]",
					string.Empty,
					StringTable.GetString(487311976),
					"<arq-pdf>            Caminho do arquivo PDF a ser assinado.",
					"<arq-assinado>       Caminho do arquivo PDF a ser gerado. Usar a opção -ow",
					"                     para sobrescrever o arquivo original.",
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487295520),
					StringTable.GetString(487295617),
					StringTable.GetString(487295726),
					string.Empty,
					Constants.CertStoreOptionsWithThumb,
					string.Empty,
					Constants.PadesSignaturePolicyOptions,
					string.Empty,
					Constants.TsaOptions
				};
			}
		}

		protected override SignPadesCommandResult Execute(List<string> arguments, SignPadesCommandOptions options) {
			string inputPdfPath = arguments[0];
			string outputPdfPath = (arguments.Count > 1) ? arguments[1] : null;
			Util.ConfigureTimeouts(options);

			// Checked up front so an absent PDF fails with FileNotFound before any certificate or
			// policy lookup.
			if (!File.Exists(inputPdfPath)) {
				throw new CommandException("Arquivo não encontrado: " + inputPdfPath, ReturnCodes.FileNotFound);
			}

			// Exactly one of an output path or -ow is required: a path together with -ow, or
			// neither of them, both yield a syntax error.
			if (string.IsNullOrEmpty(outputPdfPath) != options.Overwrite) {
				throw new BadSyntaxException("Se -ow for utilizado, não deve haver arquivo de saída, e vice-versa.");
			}

			PKCertificateWithKey cert = Util.GetCertificateWithKey(options);

			var arbitrator = Util.GetTrustArbitrator(options);
			bool td;
			// td from the policy lookup decides whether a timestamp requester is built; otherwise
			// null is passed.
			var policyMapper = Util.GetPadesPolicy(options.Policy, options.Offline, arbitrator, out td);
			var timestampRequester = td ? Util.GetTimestampRequester(options) : null;

			PadesVisualRepresentation2 visualRepresentation;
			if (string.IsNullOrEmpty(options.VisualRep)) { // if no visual representation was specified, we use the default
				visualRepresentation = new PadesVisualRepresentation2() {
					Text = new PadesVisualText() {
						CustomText = "Assinado eletronicamente por " + cert.Certificate.SubjectDisplayName,
						IncludeSigningTime = true
					},
					Position = PadesVisualAutoPositioning.GetFootnote(-1) // the last page (-1) in footnote
				};
			} else {
				byte[] visualRepJson = Util.ReadFile(options.VisualRep);
				PadesVisualRepresentationModel2 visualRepModel;
				try {
					// The file is decoded as UTF-8, and any deserialization error is reported as
					// BadVisualRep with the parser's message.
					visualRepModel = JsonConvert.DeserializeObject<PadesVisualRepresentationModel2>(Encoding.UTF8.GetString(visualRepJson));
				} catch (Exception e) {
					throw new CommandException("Erro ao deserializar JSON: " + e.Message, ReturnCodes.BadVisualRep);
				}
				// The model is turned into the library entity with the signing certificate and the
				// options available to the conversion.
				visualRepresentation = ModelConversions.ToEntity(visualRepModel, cert.Certificate, options);
			}
			
			PadesSigner signer = new PadesSigner();
			signer.SetPdfToSign(File.ReadAllBytes(inputPdfPath));
			signer.SetSigningCertificate(cert);
			signer.SetPolicy(policyMapper);
			signer.SetTimestampRequester(timestampRequester);
			signer.SetVisualRepresentation(visualRepresentation);
			if (options.Offline) {
				Util.SetOfflineValidation(signer);
			}
			signer.ComputeSignature();
			byte[] signature = signer.GetPadesSignature();

			// With -ow the input PDF is replaced by the signed bytes.
			File.WriteAllBytes(options.Overwrite ? inputPdfPath : outputPdfPath, signature);
			return new SignPadesCommandResult() { Signer = ModelConversions.ToModel(cert.Certificate) };
		}
	}

	internal class SignPadesCommandOptions : CommonOptions {

		[LongName("visual-rep")]
		[ShortName("vr")]
		public string VisualRep { get; set; }

		[LongName("overwrite")]
		[ShortName("ow")]
		public bool Overwrite { get; set; }
	}

	internal class SignPadesCommandResult {

		public CertificateModel Signer { get; set; }

	}
}
