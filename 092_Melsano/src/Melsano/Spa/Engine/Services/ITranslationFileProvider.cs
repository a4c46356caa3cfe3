using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Exposes method to retrieve translation files.
	/// </summary>
	public interface ITranslationFileProvider
	{
		/// <summary>
		/// Retrieves the translation strings for given language.<br/>
		/// Empty translations are empty json objects.
		/// </summary>
		Task<JObject> GetTranslationFileAsync(string lang);
	}
}
