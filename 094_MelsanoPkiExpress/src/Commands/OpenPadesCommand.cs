/*
 * Opens a PDF and reports each of its signers. When --validate is given, each signer is checked
 * with the PAdES basic policy, whose timestamp settings are adjusted by a policy editor that uses
 * the same trust arbitrator. This follows the same flow as the CMS command but has no data-file or
 * extraction options, and it returns a result object holding one model per signer.
 */
using System.Collections.Generic;
using Melsano.WebPki.CommonApi;
using System.IO;
using System.Linq.Expressions;
using Melsano.Pki;
using Melsano.Pki.Pades;

namespace Melsano.PkiExpress.Commands {
    class OpenPadesCommand : Command<OpenPadesCommandOptions, OpenPadesCommandResult> {

        public override string Name {
            get {
                return "openpades";
            }
        }

        public override string Description {
            get {
                return "Opens information about a PDF file.";
            }
        }

        public override IEnumerable<string> Syntax {
            get {
                return new[] {
                    "pkie " + Name + " FILE [OPTIONS]",
                    string.Empty,
                    "Arguments:",
                    "  FILE       Path to PDF to be opened",
                    string.Empty,
                    "Options:",
                    "  --validate         Validates the signatures."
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

        protected override OpenPadesCommandResult Execute(List<string> arguments, OpenPadesCommandOptions options) {
            var inputPath = arguments[0];
            Util.ConfigureTimeouts(options);
            // The PDF is opened before the policy is built, so an unreadable file fails even
            // without --validate.
            var signature = PadesSignature.Open(inputPath);
            var res = new OpenPadesCommandResult();
            Melsano.Pki.Pades.IPadesPolicyMapperBySignerInfo policyMapper = null;
            if (options.Validate) {
                var arbitrator = Util.GetTrustArbitrator(options);
                // The mapper is built once and shared by every signer. Its PolicyEditor passes
                // each policy, with the same arbitrator, to Util.PadesTimestampPoliciesEditor.
                policyMapper = new PadesPolicyWrapperBySignerInfo(PadesPoliciesForValidation.GetPadesBasic(arbitrator)) {
                    PolicyEditor = padesPolicy => {
                        Util.PadesTimestampPoliciesEditor(padesPolicy, arbitrator);
                    }
                };
            }
            foreach (var signer in signature.Signers) {
                // This stays null without --validate, so each model carries no validation results.
                Melsano.Pki.ValidationResults vr = null;
                if (options.Validate) {
                    vr = signature.ValidateSignature(signer, policyMapper);
                }
                res.Signers.Add(ModelConversions.ToModel(signer, vr));
            }

            return res;
        }
    }
}
