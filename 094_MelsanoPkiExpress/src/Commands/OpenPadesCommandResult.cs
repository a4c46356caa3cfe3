/*
 * Renders PAdES signers as console output sections. It writes a count line, then for each signer a
 * numbered heading and a table of certificate fields, message digest and any signing times,
 * followed by validation results when present. ConsoleOutputConversions helpers fill the table and
 * the validation text into one shared ConsoleOutputBuilder, and GetOutput returns the sections at
 * the end.
 */
using Melsano.PkiExpress.ConsoleOutput;
using Melsano.WebPki.CommonApi;
using System.Collections.Generic;

namespace Melsano.PkiExpress.Commands {

	internal class OpenPadesCommandResult : IConsoleResult {

		public List<PadesSignerModel> Signers { get; set; } = new List<PadesSignerModel>();

		public IEnumerable<ConsoleOutputSection> GetConsoleOutput() {
			var output = new ConsoleOutputBuilder();
			output.AppendLine(string.Format(Resources.OpenPadesCommand_SignaturesCount, Signers.Count));
			for (int i = 0; i < Signers.Count; i++) {
				PadesSignerModel signature = Signers[i];
				output.AppendLine();
				// Numbering is one-based, so Signers[0] shows as signature 1.
				output.AppendLine(string.Format(Resources.OpenPadesCommand_SignatureN, i+1));
				output.AppendLine(Resources.OpenPadesCommand_SignerCertificate);
				output.AppendLine();
				
				var table = new ConsoleOutputTable();
				ConsoleOutputConversions.AddConsoleOutputItems(signature.Certificate, table);
				// The digest is shown as its algorithm name plus its value in uppercase hex from
				// Convert.ToHexString.
				table.Add(Resources.OpenPadesCommand_MessageDigest, string.Format(Resources.MessageDigest_AlgorithmHex, signature.MessageDigest.DigestAlgorithmName, System.Convert.ToHexString(signature.MessageDigest.DigestValue)));
				if (signature.SigningTime != null) {
					table.Add(Resources.OpenPadesCommand_SigningTime, signature.SigningTime);
				}
				if (signature.CertifiedDateReference != null) {
					table.Add(Resources.OpenPadesCommand_CertifiedDateReference, signature.CertifiedDateReference);
				}
				output.AppendTable(table);

				// Validation text is written only when results were attached; otherwise the
				// signer's block ends after its table.
				if(signature.ValidationResults != null) {

					output.AppendLine();
					output.AppendLine(Resources.OpenPadesCommand_ValidationResult);
					output.AppendLine(Resources.OpenPadesCommand_ValidationResult_Info);
					output.AppendLine();

					ConsoleOutputConversions.WriteConsoleOutput(signature.ValidationResults, output);
				}

			}
			return output.GetOutput();
		}
	}
}
