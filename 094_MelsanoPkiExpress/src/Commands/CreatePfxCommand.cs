/*
 * Builds a PKCS#12 (PFX) file from an RSA private key given as a string argument and a certificate
 * file. The key is recognised by content as one of three forms, each marked by strings from
 * StringTable: an XML key, a JSON RSAParametersModel, or binary data holding a CSP key blob. The
 * certificate and key go into a single key entry, and the generated bytes are returned as binary
 * output. Texts shown to the user come from StringTable lookups, with the command name inserted
 * into the first syntax line.
 */
using Melsano.Pki.Stores;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using StringResources;

namespace Melsano.PkiExpress.Commands {

	internal class CreatePfxCommand : Command<CreatePfxCommandOptions, CreatePfxCommandResult> {

		public override string Name {
			get {
				return StringTable.GetString(487319363);
			}
		}

		public override string Description {
			get {
				return StringTable.GetString(487319378);
			}
		}

		public override int MinArguments {
			get {
				return 2;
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
					// 0
					StringTable.GetString(487311894) + Name + StringTable.GetString(487319441),
					string.Empty,
					StringTable.GetString(487311976),
					StringTable.GetString(487319502),
					StringTable.GetString(487319049),
					string.Empty,
					StringTable.GetString(487311684),
					StringTable.GetString(487319107),
				};
			}
		}

		protected override CreatePfxCommandResult Execute(List<string> arguments, CreatePfxCommandOptions options) {
			var keyStr = arguments[0];
			var certificateFile = arguments[1];

			Util.ConfigureTimeouts(options);

			// The key is parsed before the certificate file is read, so a bad key is reported even
			// when the certificate path is also wrong.
			var key = parseKey(keyStr);

			var cert = Util.ReadCertificateFile(certificateFile);

			var p12Generator = new Pkcs12Generator();
			// The entry alias is the certificate subject's common name, and the chain holds just
			// this one certificate.
			p12Generator.AddKeyEntry(cert.SubjectName.CommonName, key, new[] { cert });

			// A missing password becomes an empty string, so a PFX is always generated.
			var pfx = p12Generator.Generate(options.Password ?? string.Empty);

			return new CreatePfxCommandResult {
				Pfx = pfx
			};
		}

		private System.Security.Cryptography.RSA parseKey(string s) {
			// The checks run in order, and the first match wins: the XML marker first, then both
			// JSON markers together, and only then binary parsing.
			if (s.Contains(StringTable.GetString(487319171))) {
				try {
					var rsa = System.Security.Cryptography.RSA.Create();
					rsa.FromXmlString(s);
					return rsa;
				} catch (Exception ex) {
					throw new CommandException(StringTable.GetString(487319215), ReturnCodes.BadKey, ex);
				}
			} else if (s.Contains(StringTable.GetString(487319225)) && s.Contains(StringTable.GetString(487319217))) {
				try {
					var parametersModel = JsonConvert.DeserializeObject<RSAParametersModel>(s);
					var rsa = System.Security.Cryptography.RSA.Create();
					// Parameters are imported from the JSON model's conversion to RSAParameters;
					// any deserialisation or import error is wrapped as BadKey with the original
					// exception kept.
					rsa.ImportParameters(parametersModel.ToRSAParameters());
					return rsa;
				} catch (Exception ex) {
					throw new CommandException(StringTable.GetString(487319241), ReturnCodes.BadKey, ex);
				}
			} else {
				byte[] data;
				// Input that matches neither marker and is not in a recognised binary form gets
				// BadKeyFormat. Recognised binary that fails CSP blob import gets BadKey instead.
				if (Util.TryParseBinary(s, out data)) {
					try {
						var rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
						rsa.ImportCspBlob(data);
						return rsa;
					} catch (Exception ex) {
						throw new CommandException(StringTable.GetString(487319250), ReturnCodes.BadKey, ex);
					}
				} else {
					throw new CommandException(StringTable.GetString(487319291), ReturnCodes.BadKeyFormat, null);
				}
			}
		}
	}
}
