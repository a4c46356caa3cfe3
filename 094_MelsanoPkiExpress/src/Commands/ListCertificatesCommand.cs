/*
 * Lists certificates from the store selected by the common store options and returns them as a
 * result object instead of plain lines. Choosing the store and applying filters such as --pki or
 * --auth is left to Util.GetStoreCertificates. This command only converts each returned entry's
 * Certificate into a model, keeping the returned order.
 */
using System.Collections.Generic;
using Melsano.WebPki.CommonApi;

namespace Melsano.PkiExpress.Commands {
    class ListCertificatesCommand : Command<CommonOptions, ListCertificatesCommandResult> {

        public override string Name {
            get {
                return "list";
            }
        }

        public override string Description {
            get {
                return "Lists certificates in store";
            }
        }

        /// <summary>
        /// A maximum of zero declares that no positional arguments are accepted; all input comes
        /// through options.
        /// </summary>
        public override int? MaxArguments {
            get {
                return 0;
            }
        }

        public override IEnumerable<string> Syntax {
            get {
                // The store option block comes from the shared Constants.CertStoreOptions text, so
                // it stays identical across the commands that use it.
                return new[] {
                    "pkie " + Name + " [OPTIONS]",
                    string.Empty,
                    Constants.CertStoreOptions,
                    string.Empty,
                    "  --pki       Filter certificates valid for pki.",
                    "              Equivalent to --purpose 1.3.6.1.5.5.7.3.4",
                    string.Empty,
                    "  --auth      Filter certificates valid for client-authentication.",
                    "              Equivalent to --purpose 1.3.6.1.5.5.7.3.2",
                    string.Empty,
                    "Examples:",
                    "---------",
                    string.Empty,
                    "List certificates in the current user store:",
                    string.Empty,
                    "> pkie " + Name,
                    string.Empty,
                    "List certificates in the local machine store:",
                    string.Empty,
                    "> pkie " + Name + " --machine",
                    string.Empty,
                    "List certificates in a store on drive E:",
                    string.Empty,
                    "> pkie " + Name + " --store disc:E:#o:\"Certificados A3\""
                };
            }
        }

        protected override ListCertificatesCommandResult Execute(List<string> arguments, CommonOptions options) {

            var issuersUrisFromPfx = string.Empty;
            var listCommandCerts = Util.GetStoreCertificates(options, out issuersUrisFromPfx);
            var res = new ListCertificatesCommandResult();
            // The result holds one model per returned entry, built from the entry's Certificate
            // property.
            listCommandCerts.ForEach(c => res.Certificates.Add(ModelConversions.ToModel(c.Certificate, false)));
            
            return res;
        }
    }
}
