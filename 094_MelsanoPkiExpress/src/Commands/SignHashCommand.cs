/*
 * Implements sign-hash: decodes a base64 digest, settles on its algorithm and signs it with the
 * certificate's key, returning the signature in base64. Without -a, the algorithm is inferred from
 * the digest length; with -a, the name must parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melsano.PkiExpress;
using Melsano.PkiExpress.Attributes;
using StringResources;

namespace Melsano.PkiExpress.Commands {
	internal class SignHashCommand : Command<SignHashCommandOptions> {

		public SignHashCommand() { }

		public override string Name {
			get { return "sign-hash"; }
		}

		public override string Description {
			get { return "Assina um resumo criptográfico."; }
		}

		public override int MinArguments { get { return 1; } }

		public override int? MaxArguments { get { return 1; } }

		public override IEnumerable<string> Syntax {
			get {
				return new List<string>() {
					"Uso: " + Name + " <hash-em-base64> [<opções>]",
					string.Empty,
					StringTable.GetString(487311976),
					"<hash-em-base64>     Resumo criptográfico a ser assinado em base64.",
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487293962),
					StringTable.GetString(487294076),
					string.Empty,
					Constants.CertStoreOptionsWithThumb
				};
			}
		}

		protected override IEnumerable<string> Execute(List<string> arguments, SignHashCommandOptions options) {
			byte[] hash;
			// A decoding failure exits with BadHash, quoting the argument.
			if (!Util.TryParseBinary(arguments[0], out hash))
				throw new CommandException("Hash inválida: " + arguments[0], ReturnCodes.BadHash);

			Melsano.Pki.DigestAlgorithm algorithm;
			if (options.Algorithm == null) {
				// The first candidate whose ByteLength equals the digest length is taken: a
				// 32-byte hash picks SHA-256, a 20-byte one SHA-1, a 64-byte one SHA-512.
				algorithm = new[] {
					Melsano.Pki.DigestAlgorithm.MD5,
					Melsano.Pki.DigestAlgorithm.SHA1,
					Melsano.Pki.DigestAlgorithm.SHA256,
					Melsano.Pki.DigestAlgorithm.SHA384,
					Melsano.Pki.DigestAlgorithm.SHA512
				}.FirstOrDefault(a => (a.ByteLength == hash.Length));
				// No match, such as a 28-byte digest, means the algorithm cannot be inferred and
				// the user has to pass -a.
				if (algorithm == null) {
					throw new CommandException("Não foi possível determinar a algoritmo da hash, por favor indique.", ReturnCodes.BadHash);
				}
			} else if (!Util.TryParseAlgorithm(options.Algorithm, out algorithm)) {
				throw new CommandException("Algoritmo desconhecido: " + options.Algorithm, ReturnCodes.BadAlgorithm);
			}

			var cert = Util.GetCertificateWithKey(options);
			// The digest is signed as given, with no rehashing step in this command.
			byte[] signature = cert.SignHash(algorithm, hash);
			return new[] { Convert.ToBase64String(signature) };
		}
	}

	internal class SignHashCommandOptions : CommonOptions {

		[ShortName("a")]
		public string Algorithm { get; set; }

	}
}
