using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Exposes methods to load customizable assets. Unlike <see cref="IResourceLoader"/> it prioritizes the files located in assets folder in blob storage.
	/// </summary>
	public interface ICustomizableAssetLoader
	{
		/// <summary>
		/// Searches for the asset first in assets directory blob storage, if not found
		/// reads the embedded file and returns it's content with its content type.
		/// </summary>
		Task<(byte[] Content, string ContentType)> GetAssetAsync(string name);
	}

}
