/*
 * Implements sign-data: decodes the single argument as binary data, picks a digest algorithm
 * (SHA-256 unless -a names another), and signs the data with the selected certificate's key,
 * returning the signature as one base64 line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Melsano.PkiExpress;
using Melsano.PkiExpress.Attributes;
using StringResources;

namespace Melsano.PkiExpress.Commands {
	internal class SignDataCommand : Command<SignDataCommandOptions> {

		public SignDataCommand() { }

		public override string Name {
			get { return "sign-data"; }
		}

		public override string Description {
			get { return "Assina um resumo criptográfico."; }
		}

		public override int MinArguments { get { return 1; } }

		public override int? MaxArguments { get { return 1; } }

		public override IEnumerable<string> Syntax {
			get {
				return new List<string>() {
					"Uso: " + Name + " <dados-em-base64> [<opções>]",
					string.Empty,
					StringTable.GetString(487311976),
					"<dados-em-base64>    Dados a serem assinados em base64.",
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487294514),
					StringTable.GetString(487294629),
					string.Empty,
					Constants.CertStoreOptionsWithThumb
				};
			}
		}

		protected override IEnumerable<string> Execute(List<string> arguments, SignDataCommandOptions options) {
			byte[] data;
			// Failing to decode ends the command with the BadData return code, quoting the input.
			if (!Util.TryParseBinary(arguments[0], out data))
				throw new CommandException("Dados inválidos: " + arguments[0], ReturnCodes.BadData);

			Melsano.Pki.DigestAlgorithm algorithm;
			// A missing -a means SHA-256; an unrecognized name fails with BadAlgorithm rather than
			// falling back to the default.
			if (options.Algorithm == null) {
				algorithm = Melsano.Pki.DigestAlgorithm.SHA256;
			} else if (!Util.TryParseAlgorithm(options.Algorithm, out algorithm)) {
				throw new CommandException("Algoritmo desconhecido: " + options.Algorithm, ReturnCodes.BadAlgorithm);
			}


			var cert = Util.GetCertificateWithKey(options);
			// Passes the raw data, not a digest, along with the chosen algorithm.
			byte[] signature = cert.SignData(algorithm, data);
			return new[] { Convert.ToBase64String(signature) };
		}

	}

	internal class SignDataCommandOptions : CommonOptions {

		[ShortName("a")]
		public string Algorithm { get; set; }

	}
}
