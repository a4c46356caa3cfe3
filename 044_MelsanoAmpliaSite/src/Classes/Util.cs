using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Melsano.Spa.Engine;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.Classes
{
	/// <summary>
	/// Site helpers, written from their callers: only the members the entities need so far.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// The name a CA's certificate and CRLs are published under (used in URLs and file names):
		/// the CA name without diacritics, with every run of other than letters and digits made one '-'.
		/// </summary>
		public static string NormalizeCARepositoryName(string name)
			=> Regex.Replace(name.RemoveDiacritics() ?? string.Empty, "[^A-Za-z0-9]+", "-").Trim('-');

		public static List<string> DecodeKeywordsJson(string json)
			=> JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();

		/// <summary>
		/// Keywords are kept trimmed, without empty entries or repeats.
		/// </summary>
		public static List<string> NormalizeKeywords(IEnumerable<string> keywords)
			=> keywords?.Select(k => k?.Trim()).Where(k => !string.IsNullOrEmpty(k)).Distinct().ToList() ?? new List<string>();
	}
}
