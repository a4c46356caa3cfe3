/*
 * Merges two or more CMS signature files into one file written to the first argument's path. Each
 * input is opened and checked for encapsulated content. A data file is demanded only when none of
 * the inputs has content. The signatures are merged through CadesSignatureEditor. The merged
 * result then has its encapsulated content removed or added to match --detached before its encoded
 * bytes are written out. Nothing is printed on success.
 */
using System.Collections.Generic;
using System.IO;
using Melsano.Pki.Cades;

namespace Melsano.PkiExpress.Commands {

    class MergeCmsCommand : Command<MergeCmsOptions> {

        public override string Name {
            get {
                return "mergecms";
            }
        }

        public override string Description {
            get {
                return "Merges multiple CMS into one";
            }
        }

        public override int MinArguments {
            get {
                return 3;
            }
        }

        public override IEnumerable<string> Syntax {
            get {
                return new[] {
                    "pkie " + Name + " FILE CMS CMS [CMS ...] [OPTIONS]",
                    string.Empty,
                    "Arguments:",
                    "  FILE       Path to output merged CMS",
                    "  CMS        Path to CMS to be merged, separated by spaces",
                    string.Empty,
                    "Options:",
                    "  --detached Output CMS should be detached",
                    "  --data     Path to data file",
                    "             (required if all given CMS are detached)"
                    };
            }
        }

        protected override IEnumerable<string> Execute(List<string> arguments, MergeCmsOptions options) {
            var outputPath = arguments[0];
            // Everything after the output path is an input CMS. The minimum of three arguments
            // guarantees at least two inputs.
            var cmsPaths = arguments.GetRange(1, arguments.Count - 1);

            Util.ConfigureTimeouts(options);
            // This starts true and is cleared by the first input that has encapsulated content, so
            // it ends true only if every input is detached.
            var allDetached = true;
            var signatures = new List<CadesSignature>();
            foreach (var cmsPath in cmsPaths) {
                using (Stream inputStream = Util.OpenFileRead(cmsPath)) {
                    var signature = CadesSignature.Open(cmsPath);
                    if (signature.HasEncapsulatedContent) {
                        allDetached = false;
                    }

                    signatures.Add(signature);
                }
            }
            if (allDetached && string.IsNullOrEmpty(options.DataFile)) {
                throw new CommandException("Please specify a data file, since at least one of the provided CMS is detached.", ReturnCodes.DataFileNeeded);
            }
            byte[] dataFileBytes = null;
            byte[] mergedBytes;
            // Without --data the merge relies on content found in the inputs; with it, the data
            // bytes are read and handed to the merge.
            if (string.IsNullOrEmpty(options.DataFile)) {
                mergedBytes = CadesSignatureEditor.MergeSignatures(signatures);
            } else {
                dataFileBytes = Util.ReadFile(options.DataFile);
                mergedBytes = CadesSignatureEditor.MergeSignatures(signatures, dataFileBytes);
            }

            var mergedSignature = CadesSignatureEditor.Open(mergedBytes);

            // The output form follows only --detached, not the form of the inputs: existing
            // content is stripped when --detached is set.
            if (options.Detached) {
                if (mergedSignature.Signature.HasEncapsulatedContent) {
                    mergedSignature.RemoveEncapsulatedContent();
                }
            } else {
                // For an attached output that lacks content, the data file bytes are added.
                // dataFileBytes holds data only when --data was given.
                if (!mergedSignature.Signature.HasEncapsulatedContent) {
                    mergedSignature.AddEncapsulatedContent(dataFileBytes);
                }
            }

            File.WriteAllBytes(outputPath, mergedSignature.Signature.EncodedValue);
            // A null result means there is no console output; the merged file is the only product.
            return null;
        }
    }
}
