using Melsano.TelreTo.Site.Classes;
using System.Text;
using Newtonsoft.Json;

namespace Melsano.Commons.BlobStorage;

public static class AppBlobStorageExtensions
{
	/// <summary>
	/// Enums are stored as names, so renaming an enum member breaks blobs that are already stored.
	/// </summary>
	private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
	{
		Converters = new[] { new Newtonsoft.Json.Converters.StringEnumConverter() },
		Formatting = Newtonsoft.Json.Formatting.None,
	};

	public static Task PutAsJsonAsync<T>(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, string blobName, T value)
	{
		var json = JsonConvert.SerializeObject(value, JsonSerializerSettings);
		return blobStorage.PutAsync(folder, blobName, Encoding.UTF8.GetBytes(json));
	}

	public static Task PutAsJsonAsync<T>(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId, T value)
		=> blobStorage.PutAsJsonAsync(folder, blobId.ToString(), value);

	/// <summary>
	/// Reads use default settings; the string names written by the converter are still accepted
	/// when parsed back into enums.
	/// </summary>
	public static async Task<T?> GetJsonAsAsync<T>(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, string blobName)
	{
		var encoding = Encoding.UTF8;
		var bytes = await blobStorage.GetAsync(folder, blobName);
		var json = encoding.GetString(bytes);
		// A blob holding the JSON literal null deserializes to null.
		return JsonConvert.DeserializeObject<T>(json);
	}

	public static Task<T?> GetJsonAsAsync<T>(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.GetJsonAsAsync<T>(folder, blobId.ToString());
}
