/*
 * Reads a PFX file and loads its certificates with persisted keys. It adds only those that carry a
 * private key to the personal ("My") store of either the current user or the local machine. The
 * --machine option switches the key-set flag and the store location together, so the keys and the
 * certificates end up in the same scope. The number of certificates added becomes the single
 * output line, and adding none is an error with its own return code.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Melsano.PkiExpress.Commands;
using Melsano.PkiExpress;
using Melsano.Pki;

namespace Melsano.PkiExpress.Commands {
    class ImportPfxCommand : Command<ImportPfxCommandOptions> {

        public override string Name {
            get {
                return "importpfx";
            }
        }

        public override string Description {
            get {
                return "Imports a pfx file to a certificate store";
            }
        }

        public override int MinArguments {
            get {
                return 1;
            }
        }

        public override int? MaxArguments {
            get {
                return 2;
            }
        }

        public override IEnumerable<string> Syntax {
            get {
                return new[] {
                    "pkie " + Name + " FILE [PASSWORD] [OPTIONS]",
                    string.Empty,
                    "Arguments:",
                    "  FILE       Path to pfx file.",
                    "  PASSWORD   Password to open pfx file, if any",
                    string.Empty,
                    "Options:",
                    "  --machine  Import to store local machine store. Otherwise, user store."
                };
            }
        }

        protected override IEnumerable<string> Execute(List<string> arguments, ImportPfxCommandOptions options) {

            var pfxPath = arguments[0];
            // The password is the optional second argument. When it is absent, null is passed to
            // Import.
            var password = arguments.Count > 1 ? arguments[1] : null;
            var pfxBytes = Util.ReadFile(pfxPath);
            // PersistKeySet keeps the imported private keys after the certificate objects go away,
            // so the store entries stay usable. Machine and Exportable are then OR-ed on top of
            // it.
            var keyStorageFlags = X509KeyStorageFlags.PersistKeySet;
            
            if (options.Machine) {
                keyStorageFlags |= X509KeyStorageFlags.MachineKeySet;
            }

            if (options.Exportable) {
                keyStorageFlags |= X509KeyStorageFlags.Exportable;
            }

            var storeLocation = options.Machine ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
            var importedCount = 0;
            using (var store = new X509Store(StoreName.My, storeLocation)) {
                // ReadWrite access is required for Add. The finally block closes the store even if
                // Import throws or no keyed certificate is found.
                store.Open(OpenFlags.ReadWrite);
                try {
                    var certificates = new X509Certificate2Collection();
                    certificates.Import(pfxBytes, password, keyStorageFlags);
                    foreach (var cert in certificates) {
                        // Certificates without a private key in the same PFX, such as chain
                        // certificates, are skipped and not counted.
                        if (cert.HasPrivateKey) {
                            store.Add(cert);
                            importedCount++;
                        }
                    }

                    if (importedCount == 0) {
                        // This is thrown inside the try, so the store is still closed. Keyed
                        // certificates are added one by one, so any added before a failure stay in
                        // the store.
                        throw new CommandException("No certificates with private keys found.", ReturnCodes.NoCertsWithKey);
                    }

                } finally {
                    store.Close();
                }
            }

            // For example, two keyed certificates imported for the current user give "Imported 2
            // certificates to the local CurrentUser store."
            return new[] { string.Format("Imported {0} certificates to the local {1} store.", importedCount, storeLocation) };
        }
    }
}
