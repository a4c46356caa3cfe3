/*
 * Opens a CMS file and reports each signer, optionally validating the signatures and optionally
 * extracting the encapsulated content. A data file stream is attached only when validating, so
 * detached signatures can be checked against it. One policy mapper is built per run and reused for
 * every signer. A MissingDataDigestException anywhere in the block is turned into a "data file
 * needed" command error.
 */
using System.Collections.Generic;
using Melsano.WebPki.CommonApi;
using System.IO;
using System.Linq.Expressions;
using Melsano.Pki;
using Melsano.Pki.Cades;

namespace Melsano.PkiExpress.Commands {
    class OpenCadesCommand : Command<OpenCadesCommandOptions, OpenCadesCommandResult> {
        public override string Name {
            get {
                return "opencades";
            }
        }

        public override string Description {
            get {
                return "Opens information about a cms file.";
            }
        }

        public override IEnumerable<string> Syntax {
            get {
                return new[] {
                    "pkie " + Name + " FILE [OPTIONS]",
                    string.Empty,
                    "Arguments:",
                    "  FILE       Path to CMS to be opened",
                    string.Empty,
                    "Options:",
                    "  --validate         Validates the signatures.",
                    "  --extract FILE     Path to output the encapsulated content, if available.",
                    "  --data    FILE     Path to the data file, if needed.",
                    "                     Only used when validating."
                    };
            }
        }

        public override int MinArguments {
            get {
                return 1;
            }
        }

        public override int? MaxArguments {
            get {
                return 1;
            }
        }

        protected override OpenCadesCommandResult Execute(List<string> arguments, OpenCadesCommandOptions options) {

            var inputPath = arguments[0];

            Util.ConfigureTimeouts(options);

            try {
                // The data file is opened only when validating and a path is given; otherwise the
                // using variable is null, which C# allows. The stream stays open until every
                // signer has been validated.
                using (var dataFileStream = options.Validate && !string.IsNullOrEmpty(options.DataFile) ? Util.OpenFileRead(options.DataFile) : null) {
                    var sig = CadesSignature.Open(inputPath);

                    if (dataFileStream != null) {
                        sig.SetExternalData(dataFileStream);
                    }

                    // Extraction happens before and independently of validation, and it fails with
                    // its own return code when the CMS has no content.
                    if (!string.IsNullOrEmpty(options.ExtractContent)) {
                        if (!sig.HasEncapsulatedContent) {
                            throw new CommandException("Unable to extract encapsulated content: signature has none.", ReturnCodes.NoEncapsulatedContent);
                        }
                        using (var outputStream = Util.OpenFileWrite(options.ExtractContent)) {
                            sig.WriteEncapsulatedContent(outputStream);
                        }
                    }

                    var res = new OpenCadesCommandResult() { HasEncapsulatedContent = sig.HasEncapsulatedContent};

                    // This stays null unless validating, and is only used inside the validation
                    // branch.
                    ICadesPolicyMapperBySignerInfo policyMapper = null;
                    if (options.Validate) {
                        var arbitrator = Util.GetTrustArbitrator(options);
                        // The CAdES basic policy is built with the trust arbitrator from the
                        // options. The PolicyEditor lambda passes a policy, together with the same
                        // arbitrator, to Util.CadesTimestampPoliciesEditor, so timestamp checks
                        // use the same trust settings.
                        policyMapper = new CadesPolicyWrapperBySignerInfo(Melsano.Pki.Cades.CadesPoliciesForValidation.GetCadesBasic(arbitrator)) {
                            PolicyEditor = cadesPolicy => {
                                Util.CadesTimestampPoliciesEditor(cadesPolicy, arbitrator);
                            }
                        };
                    }
                    foreach (var signer in sig.Signers) {

                        // This stays null without --validate, and ToModel receives null, which the
                        // result printer uses to omit the validation section.
                        Melsano.Pki.ValidationResults vr = null;

                        if (options.Validate) {
                            vr = sig.ValidateSignature(signer, policyMapper);
                        }

                        res.Signers.Add(ModelConversions.ToModel(signer, vr));
                    }

                    return res;
                }
            } catch (MissingDataDigestException) {
                throw new CommandException("Unable to validate CMS as it does not have encapsulated content, nor the data file was provided.", ReturnCodes.DataFileNeeded);
            }
        }
    }
}
