/*
 * Implements start-auth: begins certificate authentication by generating a nonce and returns it
 * with the digest algorithm the client must use to sign it. The nonce store given to the library
 * lives only in memory and is discarded, so when -ns names a directory, an empty file named after
 * the base64url nonce records that the nonce was issued.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.PkiExpress;
using Melsano.PkiExpress.Attributes;
using StringResources;

namespace Melsano.PkiExpress.Commands {
	internal class StartAuthCommand : Command<StartAuthCommandOptions, ToSignDataResult> {

		public StartAuthCommand() { }

		public override string Name {
			get { return "start-auth"; }
		}

		public override string Description {
			get { return "Inicializa o processo de autenticação com certificado."; }
		}

		/// <summary>
		/// Takes no positional arguments.
		/// </summary>
		public override int? MaxArguments { get { return 0; } }

		public override IEnumerable<string> Syntax {
			get { 
				return new List<string>() {
					"Uso: " + Name,
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487296612),
					StringTable.GetString(487296711),
					string.Empty
				};
			}
		}

		protected override ToSignDataResult Execute(List<string> arguments, StartAuthCommandOptions options) {
			Util.ConfigureTimeouts(options);

			MemoryNonceStore dummyNonceStore = new MemoryNonceStore();
			var auth = new PKCertificateAuthentication(dummyNonceStore);
			byte[] nonce = auth.Start();
			// The digest algorithm is fixed by PKCertificateAuthentication, not chosen by the
			// caller.
			DigestAlgorithm authDigestAlg = PKCertificateAuthentication.DigestAlgorithm;

			string nonceStore = options.NonceStore;
			if (!string.IsNullOrEmpty(nonceStore)) { // if the -ns option was specified
				// The directory must already exist; it is never created here.
				if (!Directory.Exists(nonceStore)) {
					throw new CommandException("Diretório não encontrado: " + nonceStore, ReturnCodes.DirectoryNotFound);
				}
				// Base64url keeps the nonce free of '/' and '+', so it can serve as a file name.
				string path = Path.Combine(nonceStore, Util.ConvertToBase64UrlString(nonce));
				File.Create(path); // we just create a file without content, signifying that this nonce exists
			}

			return new ToSignDataResult() { 
				ToSignData = nonce,
				DigestAlgorithmName = authDigestAlg.Name,
				DigestAlgorithmOid = authDigestAlg.Oid
			};
		}

	}

	internal class StartAuthCommandOptions : CommonOptions {

		[ShortName("ns")]
		[LongName("nonce-store")]
		public string NonceStore { get; set; }

	}
}
