using Newtonsoft.Json.Linq;
using System.IO;
using System.Reflection;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Loads embedded files as bytes, json etc.
	/// </summary>
	public interface IResourceLoader
	{
		/// <summary>
		/// Searches for the embedded file relative to entry assembly and returns its Bytes.
		/// Pass a <paramref name="assembly"/> to override the entry assembly.
		/// </summary>
		public byte[] GetFile(string filename, Assembly assembly = null);

		/// <summary>
		/// Searches for the embedded file relative to entry assembly and returns its Bytes.
		/// If not found returns null. Pass a <paramref name="assembly"/> to override the entry assembly.
		/// </summary>
		public byte[] GetFileIfExists(string filename, Assembly assembly = null);

		/// <summary>
		/// Reads the embedded file relative to the entry assembly, or to assembly when given, and
		/// parses it as a JSON object.
		/// </summary>
		public JObject GetJsonFromFile(string filename, Assembly assembly = null);

		/// <summary>
		/// Follows the IfExists naming of GetFileIfExists and GetResourceStreamIfExists, whose
		/// comments state they return null when the file is not found.
		/// </summary>
		public JObject GetJsonFromFileIfExists(string filename, Assembly assembly = null);

		/// <summary>
		/// Searches for the embedded file relative to entry assembly and returns its Stream.
		/// Pass a <paramref name="assembly"/> to override the entry assembly.
		/// </summary>
		public Stream GetResourceStream(string filename, Assembly assembly = null);

		/// <summary>
		/// Searches for the embedded file relative to entry assembly and returns its Stream.
		/// If not found returns null. Pass a <paramref name="assembly"/> to override the entry assembly.
		/// </summary>
		public Stream GetResourceStreamIfExists(string filename, Assembly assembly = null);
	}
}
