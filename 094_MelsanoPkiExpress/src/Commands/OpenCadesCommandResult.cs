/*
 * Turns the signers gathered by the opencades command into console sections. It prints a count
 * line, then for each signer a numbered header, a table of certificate fields, the message digest
 * and any signing time or certified date reference. A validation block follows only when that
 * signer carries validation results.
 */
using System.Collections.Generic;
using Melsano.WebPki.CommonApi;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using System.Linq;
using Melsano.PkiExpress.ConsoleOutput;
using System;

namespace Melsano.PkiExpress.Commands
{
    class OpenCadesCommandResult : IConsoleResult {

        /// <summary>
        /// The list is initialized here so the command can add signers without a null check.
        /// </summary>
        public List<CadesSignerModel> Signers { get; set; } = new List<CadesSignerModel>();

        public bool HasEncapsulatedContent { get; set; }

        public IEnumerable<ConsoleOutputSection> GetConsoleOutput() {
            var bldr = new ConsoleOutputBuilder();

            bldr.AppendLine(string.Format("Signatures found: {0}", Signers.Count));

            for (int i = 0; i < Signers.Count; i++) {

                var signer = Signers[i];

                bldr.AppendLine();
                // Signers are numbered from 1 for display, so index 0 prints as "Signer 1".
                bldr.AppendLine(string.Format("Signer {0}", i + 1));
                bldr.AppendLine(Constants.HorizontalLine);
                bldr.AppendLine();

                var cert = new ConsoleOutputTable();
                ConsoleOutputConversions.AddConsoleOutputItems(signer.Certificate, cert);
                // The digest is shown through the shared Constants.FormattedHexValue format, from
                // the algorithm name and the hex string of the digest bytes.
                cert.Add("Digest Algorithm", string.Format(Constants.FormattedHexValue, signer.MessageDigest.DigestAlgorithmName,
                    System.Convert.ToHexString(signer.MessageDigest.DigestValue)));

                if (signer.SigningTime != null) {
                    cert.Add("Signing Time", signer.SigningTime);
                }

                if (signer.CertifiedDateReference != null) {
                    cert.Add("Certified Date Reference", signer.CertifiedDateReference);
                }

                bldr.AppendTable(cert);

                // ValidationResults is null when --validate was not given, so the whole validation
                // block is skipped.
                if (signer.ValidationResults != null) {
                    bldr.AppendLine();
                    bldr.AppendLine("Validation results");
                    bldr.AppendLine(Constants.HorizontalLine);
                    bldr.AppendLine();
                    ConsoleOutputConversions.WriteConsoleOutput(signer.ValidationResults, bldr);
                }
            }

            return bldr.GetOutput();
        }
    }
}
