/*
 * Formats a verification code for display. A 32-character code that parses as a GUID is returned
 * in hyphenated 8-4-4-4-12 form. Any other code is split into four equal hyphen-joined groups; for
 * example, a 16-character code becomes four groups of 4.
 */
using System;
using System.Linq;

namespace Melsano.Signer.Site.Services
{
	public class VerificationCodeFormatter : IVerificationCodeFormatter
	{
		const int GuidDefaultLength = 32;
		const int VerificationCodeGroups = 4;

		public string Format(string code)
		{
			if (code.Length == GuidDefaultLength) {
				if (Guid.TryParse(code, out Guid guid))
					return guid.ToString();
			}

			int charsPerGroup = code.Length / VerificationCodeGroups;

			return string.Join("-", Enumerable.Range(0, VerificationCodeGroups)
				.Select(g => code.Substring(g * charsPerGroup, charsPerGroup))
			);
		}
	}
}
