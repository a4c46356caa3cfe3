/*
 * Creates a new RSA key pair and returns its private key, exported as XML, JSON or a Base64 CSP
 * blob, with an optional certificate signing request. Execute first checks the key size against a
 * fixed list and parses the format text, throwing a CommandException with its own return code for
 * each failure, before any key is made. When a CSR is requested, the CSR generator receives the
 * public key and its to-be-signed bytes are signed locally with the new private key. The options
 * class supplies the defaults, a 2048-bit size and a JSON format.
 */
using System;
using System.Collections.Generic;
using Melsano.PkiExpress.Attributes;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Melsano.Pki;
using StringResources;

namespace Melsano.PkiExpress.Commands {
	class GenerateKeyCommand : Command<GenerateKeyCommandOptions, GenerateKeyCommandResult> {

		private enum KeyFormats {
			Xml,
			Json,
			Blob,
		}

		/// <summary>
		/// Only these three sizes are accepted, and the check is exact list membership, so 3072 is
		/// rejected.
		/// </summary>
		private static readonly List<int> SupportedKeySizes = new List<int> { 1024, 2048, 4096 };

		public override string Name {
			get {
				return StringTable.GetString(487320524);
			}
		}

		public override string Description {
			get {
				return StringTable.GetString(487320542);
			}
		}

		public override int? MaxArguments {
			get {
				return 0;
			}
		}

		public override IEnumerable<string> Syntax {
			get {
				return new string[] {
					// 0
					StringTable.GetString(487311894) + Name + StringTable.GetString(487317107),
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487320544),
					StringTable.GetString(487320128),
					StringTable.GetString(487320237)
				};
			}
		}

		protected override GenerateKeyCommandResult Execute(List<string> arguments, GenerateKeyCommandOptions options) {
			if (!SupportedKeySizes.Contains(options.Size)) {
				throw new CommandException(string.Format(StringTable.GetString(487320307), options.Size), ReturnCodes.KeySizeNotSupported, null);
			}

			KeyFormats keyFormat;
			if (!TryParseKeyFormat(options.Format, out keyFormat)) {
				throw new CommandException(StringTable.GetString(487319827) + options.Format, ReturnCodes.BadKeyFormat, null);
			}

			// Generate the key pair
			// Note: we must create it with PersistKeyInCsp=false, .NET defaults to true if not specified. With PersistKeyInCsp set to true,
			//   the key would be put in the "key container", which only keeps it while the user session is alive.

			// The key class
			var key = new RSACryptoServiceProvider(options.Size) {
				PersistKeyInCsp = false
			};

			// Generate exported string from the key
			string keyToExport;
			// Every branch exports the private parameters (the true argument), so the returned key
			// text contains the full key pair. The default branch cannot be reached, because
			// TryParseKeyFormat yields only these three values.
			switch (keyFormat) {
				case KeyFormats.Xml:
					keyToExport = key.ToXmlString(true);
					break;
				case KeyFormats.Json:
					keyToExport = JsonConvert.SerializeObject(RSAParametersModel.CopyFrom(key.ExportParameters(true)));
					break;
				case KeyFormats.Blob:
					keyToExport = Convert.ToBase64String(key.ExportCspBlob(true));
					break;
				default:
					throw new NotSupportedException(string.Format(StringTable.GetString(487319859), keyFormat));
			}            

			// Generate the CSR, if requested
			string csr = null;
			// The CSR is signed by the same new key: the public half goes into the generator, its
			// to-be-signed bytes are signed with SHA-256 and PKCS#1 v1.5 padding, and the matching
			// algorithm is recorded with the signature.
			if (options.GenCsr) {
				var csrGen = new CsrGenerator {
					PublicKey = new RSAPublicKey(key.ExportParameters(false))
				};
				var signature = key.SignData(csrGen.GetToSignBytes(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				csrGen.SetPrecomputedSignature(SignatureAlgorithm.SHA256WithRSA, signature);
				csr = csrGen.Generate(true);
			}

			return new GenerateKeyCommandResult {
				Key = keyToExport,
				Csr = csr
			};
		}

		/// <summary>
		/// Matching is case-insensitive by lowering the input first; a null, empty or unknown
		/// string returns false, with Xml set only to satisfy the out parameter.
		/// </summary>
		private static bool TryParseKeyFormat(string s, out KeyFormats keyFormat) {
			if (!string.IsNullOrEmpty(s)) {
				var lower = s.ToLower();
				if (lower == StringTable.GetString(487319889)) {
					keyFormat = KeyFormats.Xml;
					return true;
				} else if (lower == StringTable.GetString(487319911)) {
					keyFormat = KeyFormats.Blob;
					return true;
				} else if (lower == StringTable.GetString(487319932)) {
					keyFormat = KeyFormats.Json;
					return true;
				}
			}

			keyFormat = KeyFormats.Xml;
			return false;
		}
	}

	/// <summary>
	/// The Format default is the same string table entry that TryParseKeyFormat maps to Json, so
	/// omitting the option yields a JSON key.
	/// </summary>
	internal class GenerateKeyCommandOptions : CommonOptions {
		[ShortName("s")]
		public int Size { get; set; } = 2048;

		[ShortName("f")]
		public string Format { get; set; } = StringTable.GetString(487319932);

		[ShortName("gc")]
		[LongName("gen-csr")]
		public bool GenCsr { get; set; }
	}
}
