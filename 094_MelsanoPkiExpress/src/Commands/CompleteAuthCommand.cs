/*
 * Finishes a challenge-response authentication: it parses the nonce, signer certificate and
 * signature from the three arguments, and optionally consumes the nonce from a directory-based
 * store. It then has PKCertificateAuthentication check the signature and certificate against the
 * trust arbitrator built from the options. The outcome goes into a result whose console output
 * shows the certificate fields followed by the validation results.
 */
using Melsano.PkiExpress.ConsoleOutput;
using Melsano.WebPki.CommonApi;
using Melsano.Pki;
using Melsano.Pki.Stores;
using System;
using System.Collections.Generic;
using System.IO;

namespace Melsano.PkiExpress.Commands
{

    class CompleteAuthCommand : Command<CompleteAuthCommandOptions, CompleteAuthCommandResult>
    {

        public override string Name => "auth-complete";

        public override string Description => "Completes an authentication operation previously started with the \"connect-auth\" command.";

        public override int MinArguments => 3;

        public override int? MaxArguments => 3;

        public override IEnumerable<string> Syntax => new string[] {
"pkie {0} nonce signer_cert_file signature_file [options]".Fill(this.Name),
"",
"Options:",
"    --nonce-store DIR   The nonce store must be a directory in the filesystem",
"    -ns DIR             and it was used in the \"connect-auth\" command.",
""
        };

        protected override CompleteAuthCommandResult Execute(List<string> arguments, CompleteAuthCommandOptions options)
        {
            // Argument order is fixed by MinArguments and MaxArguments both being 3: nonce,
            // certificate file path, then signature.
            var nonceString = arguments[0];
            var signerCertFile = arguments[1];
            var signature = arguments[2];
            Util.ConfigureTimeouts(options);
            byte[] nonceBytes;
            // A nonce that cannot be parsed is reported as a syntax error, while an unparsable
            // signature further down gets ReturnCodes.BadSignature.
            if (!Util.TryParseBinary(nonceString, out nonceBytes))
            {
                throw new CommandException("Nonce isn't in a recognized binary format: " + nonceString, ReturnCodes.BadSyntax);
            }
            var signerCert = Util.ReadCertificateFile(signerCertFile);
            byte[] signatureBytes;
            if (!Util.TryParseBinary(signature, out signatureBytes))
            {
                throw new CommandException("Signature isn't in a recognized binary format: " + signature, ReturnCodes.BadSignature);
            }
            var nonceStoreDir = options.NonceStore;
            // Without --nonce-store this whole filesystem check is skipped.
            if (!string.IsNullOrEmpty(nonceStoreDir))
            {
                if (!Directory.Exists(nonceStoreDir))
                {
                    throw new CommandException("Unable to find nonce store directory: " + nonceStoreDir, ReturnCodes.DirectoryNotFound);
                }
                // Each stored nonce is a file named by its Base64Url encoding, since plain Base64
                // can contain '/' and '+', which are not safe in file names. The error message
                // below shows the plain Base64 form instead.
                var nonceFile = Path.Combine(nonceStoreDir, Util.ConvertToBase64UrlString(nonceBytes));
                if (!File.Exists(nonceFile))
                {
                    throw new CommandException("Unable to find nonce: " + Convert.ToBase64String(nonceBytes), ReturnCodes.NonceNotFound);
                }
                // The nonce file is deleted before the signature is checked, so a stored nonce can
                // be completed at most once, whether or not the completion that follows succeeds.
                File.Delete(nonceFile);
            }
            // The authentication object gets an in-memory store built from the parsed nonce bytes
            // rather than the directory store.
            var authentication = new PKCertificateAuthentication(new MemoryNonceStore(nonceBytes));
            // The certificate passed to Complete is the encoded value read from the file; the
            // certificate that comes back through the out parameter is the one placed in the
            // result.
            var validationResults = authentication.Complete(nonceBytes, signerCert.EncodedValue, signatureBytes, Util.GetTrustArbitrator(options), out var certificate);
            return new CompleteAuthCommandResult()
            {
                Certificate = certificate.ToModel(true),
                ValidationResults = validationResults.ToModel()
            };
        }

    }


    class CompleteAuthCommandOptions : CommonOptions
    {

        [Attributes.ShortName("ns")]
        [Attributes.LongName("nonce-store")]
        public string NonceStore { get; set; }

    }


    class CompleteAuthCommandResult : IConsoleResult
    {

        public CertificateModel Certificate { get; set; }

        public ValidationResultsModel ValidationResults { get; set; }

        /// <summary>
        /// Output order is a success banner, a blank line, the certificate table, then the
        /// validation results preceded by a note that any listed problem means rejection.
        /// </summary>
        public IEnumerable<ConsoleOutputSection> GetConsoleOutput()
        {
            var output = new ConsoleOutputBuilder();
            output.AppendLine();

            output.AppendLine("SUCCESS: the signature is valid and corresponds to the given certificate.");
            output.AppendLine("This signature alone doesn't authenticate the certificate holder, so other verifications are necessary.");
            output.AppendLine();

            var certTable = new ConsoleOutputTable();
            ConsoleOutputConversions.AddConsoleOutputItems(Certificate, certTable);
            output.AppendTable(certTable);
            output.AppendLine();

            output.AppendLine("The results of the validations performed on the certificate are:");
            output.AppendLine("(if any problems are listed below, the certificate should be rejected.)");
            output.AppendLine();
            ConsoleOutputConversions.WriteConsoleOutput(ValidationResults, output);
            return output.GetOutput();
        }

    }
}
