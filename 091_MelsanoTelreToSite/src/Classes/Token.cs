/*
 * Encodes a Guid's 16 bytes, optionally followed by key bytes, as a base64url string and parses
 * such strings back. The string constructor throws on bad input, while TryParse and GetId report
 * failure instead.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Melsano.CommonEntityFramework;
using Melsano.Pki;

namespace Melsano.TelreTo.Site.Classes {
	public class Token {

		private const int guidLength = 16;

		public Guid Id { get; private set; }

		public byte[] Key { get; private set; }

		public string Value { get; private set; }

		public Token(Guid id, byte[] key = null) {
			Id = id;
			Key = key;
			if (key == null) {
				Value = Util.ConvertToBase64UrlString(id.ToByteArray());
			} else {
				Value = Util.ConvertToBase64UrlString(id.ToByteArray().Concat(key).ToArray());
			}
		}

		/// <summary>
		/// Keeps the given string as Value; decoding errors and inputs under 16 bytes throw.
		/// </summary>
		public Token(string value) {
			Value = value;
			var idPlusKey = Util.ConvertFromBase64UrlString(value);
			if (idPlusKey.Length < guidLength) {
				throw new Exception("Token too small");
			}
			Id = new Guid(idPlusKey.Take(guidLength).ToArray());
			if (idPlusKey.Length > guidLength) {
				Key = idPlusKey.Skip(guidLength).ToArray();
			}
		}

		/// <summary>
		/// Value is rebuilt from the parsed parts rather than copied from the input.
		/// </summary>
		public static bool TryParse(string value, out Token token) {
			token = null;
			byte[] idPlusKey;
			try {
				idPlusKey = Util.ConvertFromBase64UrlString(value);
			} catch {
				return false;
			}
			if (idPlusKey.Length < guidLength) {
				return false;
			}
			var id = new Guid(idPlusKey.Take(guidLength).ToArray());
			// Exactly 16 bytes leaves Key null, matching a token built without a key.
			var key = idPlusKey.Length > guidLength ? idPlusKey.Skip(guidLength).ToArray() : null;
			token = new Token(id, key);
			return true;
		}

		public static Guid? GetId(string value) {
			Token token;
			if (!TryParse(value, out token)) {
				return null;
			}
			return token.Id;
		}
	}
}
