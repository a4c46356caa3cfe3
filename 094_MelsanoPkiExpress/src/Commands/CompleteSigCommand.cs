/*
 * Finishes a signature started by "prepare-sig". It reads the original file and the encoded
 * TransferData, parses the externally produced signature bytes, and picks a CAdES, PAdES or XML
 * completion from the format recorded in the transfer data. Each completion builds its signer the
 * same way: policy from the transfer data, an optional timestamp requester, optional offline
 * validation, then the precomputed signature, and finally ComputeSignature. The resulting bytes
 * are written to the output path, and the result reports the signer certificate decoded from the
 * transfer data.
 */
using Melsano.PkiExpress.ConsoleOutput;
using Melsano.WebPki.CommonApi;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Xml;
using System;
using System.Collections.Generic;
using System.IO;

namespace Melsano.PkiExpress.Commands
{

    class CompleteSigCommand : Command<CompleteSigCommandOptions, CompleteSigCommandResult>
    {

        public override string Name => "sig-complete";

        public override string Description => "Completes a signature operation previously started with the \"prepare-sig\" command.";

        public override int MinArguments => 4;

        public override int? MaxArguments => 4;

        public override IEnumerable<string> Syntax => new string[] {
"pkie {0} transfer_file transfer_data signature output_file [options]".Fill(this.Name),
"",
"Where:",
"    transfer_file       The file for which the signature was performed with the" + "\n" +
"                        \"prepare-sig\" command",
"    transfer_data       The transfer data of the signature operation, as output by" + "\n" +
"                        the \"prepare-sig\" command",
"    signature           The signature file produced offline.",
"    output_file         The output file where the signed data will be written. If" + "\n" +
"                        the signature is in CAdES format, the output file will be" + "\n" +
"                        a p7s, which is a detached signature (it doesn't contain" + "\n" +
"                        a copy of the original file). Otherwise, in cases of PDF" + "\n" +
"                        and XML files, the original file is updated with the" + "\n" +
"                        signature data.",
"",
"Options:",
"    --data-file A_FILE  Only required when [transfer_file] is a p7s file in CAdES",
"    -df A_FILE          signatures for CoSign or CounterSign operations. It must be" + "\n" +
"                        the original content over which the signature was performed."
        };

        protected override CompleteSigCommandResult Execute(List<string> arguments, CompleteSigCommandOptions options)
        {
            var fileInput = arguments[0];
            var transferDataInput = arguments[1];
            // The signature is the third argument and the output path the fourth, as the usage
            // text shows.
            var signature = arguments[2];
            var outputPath = arguments[3];

            var fileContent = Util.ReadFile(fileInput);
            // The transfer data argument is read as a file, so it is a path to the encoded
            // transfer data and not the data itself.
            var transferData = TransferData.Decode(Util.ReadFile(transferDataInput));
            byte[] signatureBytes;
            if (!Util.TryParseBinary(signature, out signatureBytes))
            {
                throw new CommandException("Signature isn't in a recognized binary format: " + signature, ReturnCodes.BadSignature);
            }
            // An empty or missing --data-file becomes null, which completeCades treats as "no
            // separate content supplied".
            var dataFile = string.IsNullOrEmpty(options.DataFile) ? null : Util.ReadFile(options.DataFile);
            var trustArbitrator = Util.GetTrustArbitrator(options);
            // A timestamp timeout stored by "prepare-sig" is applied to the global PkiConfig
            // before Util.ConfigureTimeouts runs with this command's options.
            if (transferData.TimestampRequestTimeout.HasValue)
            {
                PkiConfig.TimestampRequestTimeout = TimeSpan.FromSeconds(transferData.TimestampRequestTimeout.Value);
            }
            Util.ConfigureTimeouts(options);
            byte[] output;
            // The format comes from the transfer data, not from the file extension. An unknown
            // value throws NotSupportedException rather than a CommandException with a return
            // code.
            switch (transferData.Format)
            {
                case TransferData.Formats.Cades:
                    output = completeCades(fileContent, transferData, signatureBytes, dataFile, trustArbitrator, options.Offline);
                    break;
                case TransferData.Formats.Pades:
                    output = completePades(fileContent, transferData, signatureBytes, trustArbitrator, options.Offline);
                    break;
                case TransferData.Formats.Xml:
                    output = completeXml(fileContent, transferData, signatureBytes, trustArbitrator, options.Offline);
                    break;
                default:
                    throw new NotSupportedException("Unrecognized transfer format: {0}".Fill(transferData.Format));
            }
            // The output is written before the signer model is built, so the file already exists
            // if decoding the certificate afterwards fails.
            File.WriteAllBytes(outputPath, output);
            // The signer reported is the certificate recorded in the transfer data; ToModel(false)
            // is used here, while the auth command uses true.
            var signerCert = Melsano.Pki.PKCertificate.Decode(transferData.Certificate);
            return new CompleteSigCommandResult()
            {
                Signer = signerCert.ToModel(false)
            };
        }

        /// <summary>
        /// Handles both a new signature and a co-signature. When the input file is itself CMS, it
        /// is set as the signature to co-sign, and the data file, if given, supplies the original
        /// content. Any other input is treated as the content to sign.
        /// </summary>
        private byte[] completeCades(byte[] fileContent, TransferData transferData, byte[] signature,byte[] dataFile, ITrustArbitrator trustArbitrator, bool offline)
        {
            var cadesSigner = new CadesSigner();
            if (Util.IsCms(fileContent))
            {
                cadesSigner.SetSignatureToCoSign(fileContent);
                if (dataFile != null)
                {
                    cadesSigner.SetDataToSign(dataFile);
                }
            }
            else
            {
                cadesSigner.SetDataToSign(fileContent);
            }

            bool offlineValidationRequired;
            // The policy lookup also reports through offlineValidationRequired whether a timestamp
            // requester must be built. When it reports false, null is passed to
            // SetTimestampRequester.
            var cadesPolicyMapper = Util.GetCadesPolicy(transferData.Policy, offline, trustArbitrator, out offlineValidationRequired);
            var timestampRequester = offlineValidationRequired ? Util.GetTimestampRequester(transferData) : null;

            cadesSigner.SetSigningCertificate(PKCertificate.Decode(transferData.Certificate));
            cadesSigner.SetPolicy(cadesPolicyMapper);
            cadesSigner.SetTimestampRequester(timestampRequester);
            // Encapsulated content is switched off only when the transfer data marks the signature
            // as detached; otherwise the signer's default is kept.
            if (transferData.Detached)
            {
                cadesSigner.SetEncapsulatedContent(false);
            }
            if (offline)
            {
                Util.SetOfflineValidation(cadesSigner);
            }
            // The precomputed signature is paired with the ToSignData saved by "prepare-sig", so
            // the transfer data must come from the same preparation that produced the signature.
            cadesSigner.SetPrecomputedSignature(signature, transferData.ToSignData);
            cadesSigner.ComputeSignature();
            return cadesSigner.GetSignature();
        }

        /// <summary>
        /// PAdES completion relies entirely on the PkiTransferData stored at preparation time; the
        /// setup mirrors the CAdES path without a data-to-sign step.
        /// </summary>
        private byte[] completePades(byte[] fileContent, TransferData transferData, byte[] signature, ITrustArbitrator trustArbitrator, bool offline)
        {
            bool offlineValidationRequired;
            var padesPolicyMapper = Util.GetPadesPolicy(transferData.Policy, offline, trustArbitrator, out offlineValidationRequired);
            var timestampRequester = offlineValidationRequired ? Util.GetTimestampRequester(transferData) : null;

            var padesSigner = new PadesSigner();
            padesSigner.SetPolicy(padesPolicyMapper);
            padesSigner.SetTimestampRequester(timestampRequester);
            if (offline)
            {
                Util.SetOfflineValidation(padesSigner);
            }
            padesSigner.SetPreComputedSignature(signature, transferData.PkiTransferData);
            padesSigner.ComputeSignature();
            return padesSigner.GetPadesSignature();
        }

        private byte[] completeXml(byte[] fileContent, TransferData transferData, byte[] signature, ITrustArbitrator trustArbitrator, bool offline)
        {
            XmlSigner xmlSigner;
            // An empty XmlElementId selects a signer for the whole document; otherwise only the
            // element with that id is signed.
            if (string.IsNullOrEmpty(transferData.XmlElementId))
            {
                xmlSigner = new FullXmlSigner();
            }
            else
            {
                var elementSigner = new XmlElementSigner();
                elementSigner.SetToSignElementId(transferData.XmlElementId);
                xmlSigner = elementSigner;
            }

            bool offlineValidationRequired;
            var xmlPolicyMapper = Util.GetXmlPolicy(transferData.Policy, offline, trustArbitrator, out offlineValidationRequired);
            var timestampRequester = offlineValidationRequired ? Util.GetTimestampRequester(transferData) : null;

            // The XML is loaded into whichever signer was chosen, so both cases share the policy,
            // timestamp and precomputed-signature steps below.
            xmlSigner.SetXml(fileContent);
            xmlSigner.SetPolicy(xmlPolicyMapper);
            xmlSigner.SetTimestampRequester(timestampRequester);
            if (offline)
            {
                Util.SetOfflineValidation(xmlSigner);
            }
            xmlSigner.SetPrecomputedSignature(signature, transferData.PkiTransferData);
            xmlSigner.ComputeSignature();
            return xmlSigner.GetSignedXml();
        }

    }


    /// <summary>
    /// Adds the --data-file / -df path option, used only by the CAdES co-sign path.
    /// </summary>
    class CompleteSigCommandOptions : CommonOptions
    {

        [Attributes.LongName("data-file")]
        [Attributes.ShortName("df")]
        public string DataFile { get; set; }

    }


    /// <summary>
    /// Carries only the signer certificate model; unlike the auth result, it builds no console
    /// output of its own.
    /// </summary>
    class CompleteSigCommandResult
    {

        public CertificateModel Signer { get; set; }

    }

}
