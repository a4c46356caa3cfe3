/*
 * Implements timestamp-pdf: adds a timestamp to a PDF using the TSA options and a basic PAdES
 * policy built from the trust options, writing the result either to a second path or over the
 * input with -ow. No signing certificate is involved, and the command produces no output lines of
 * its own.
 */
using System.Collections.Generic;
using Melsano.WebPki.CommonApi;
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
	internal class StampPdfCommand : Command<StampPdfCommandOptions> {
	
		public StampPdfCommand() { }

		public override string Name {
			get { return "timestamp-pdf"; }
		}

		public override string Description {
			get { return "Aplica um selo do tempo em um arquivo PDF."; }
		}

		public override int MinArguments { get { return 1; } }

		public override int? MaxArguments { get { return 2; } }

		public override IEnumerable<string> Syntax {
			get { 
				return new List<string>() {
					"Uso: " + Name + " <arq-pdf> [<arq-resultado>] [<opções>]",
					string.Empty,
					StringTable.GetString(487311976),
					"<arq-pdf>            Caminho do arquivo PDF a ser carimbado.",
					"<arq-resultado>      Caminho do arquivo PDF resultante. Usar a opção -ow",
					"                     para sobrescrever o arquivo original.",
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487296976),
					string.Empty,
					Constants.TsaOptions
				};
			}
		}

		protected override IEnumerable<string> Execute(List<string> arguments, StampPdfCommandOptions options) {
			string inputPdfPath = arguments[0];
			string outputPdfPath = (arguments.Count > 1) ? arguments[1] : null;
			Util.ConfigureTimeouts(options);

			// An absent input fails with FileNotFound before the TSA is contacted.
			if (!File.Exists(inputPdfPath)) {
				throw new CommandException("Arquivo não encontrado: " + inputPdfPath, ReturnCodes.FileNotFound);
			}

			// Output path and -ow are mutually exclusive, and one of them is required.
			if (string.IsNullOrEmpty(outputPdfPath) != options.Overwrite) {
				throw new BadSyntaxException("Se -ow for utilizado, não deve haver arquivo de saída, e vice-versa.");
			}

			// Unlike the signing commands, the policy here is always the basic PAdES one; no
			// policy option is read.
			var spec = PadesPolicySpec.GetBasic(Util.GetTrustArbitrator(options));
			// Built unconditionally here, unlike the signing commands that consult the policy
			// first.
			var timestampRequester = Util.GetTimestampRequester(options);

			PadesTimestamper timestamper = new PadesTimestamper();
			timestamper.SetTimestampRequester(timestampRequester);
			timestamper.SetPdf(File.ReadAllBytes(inputPdfPath));
			timestamper.SetPolicy(spec);
			// Stamp runs after the requester, PDF and policy are set, and its output is then read
			// back.
			timestamper.Stamp();
			byte[] stampedPdf = timestamper.GetStampedSignature();

			File.WriteAllBytes(options.Overwrite ? inputPdfPath : outputPdfPath, stampedPdf);
			
			return null;
		}
	}

	internal class StampPdfCommandOptions : CommonOptions {

		[LongName("overwrite")]
		[ShortName("ow")]
		public bool Overwrite { get; set; }

	}
}
