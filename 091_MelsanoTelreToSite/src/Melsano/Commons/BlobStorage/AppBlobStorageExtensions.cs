/*
 * Adapts a folder-keyed blob store to the site's needs. JSON helpers serialize a value to UTF-8
 * bytes on write, and decode and deserialize on read. The Guid overloads turn an id into its
 * string name and forward to the string-named members. Every Guid overload uses the same default
 * Guid.ToString() format, so a blob written by id can be read back by id or by that string. The
 * only shared state is one serializer settings object, and only the write path uses it.
 */
using Melsano.TelreTo.Site.Classes;
using System.Text;
using Newtonsoft.Json;

namespace Melsano.Commons.BlobStorage;

public static class AppBlobStorageExtensions
{
	/// <summary>
	/// Enums are written as their member names in quotes instead of their integer values, and
	/// output has no indentation, so stored JSON stays compact. Changing these settings changes the
	/// bytes of every blob written afterward.
	/// </summary>
	private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
	{
		Converters = new[] { new Newtonsoft.Json.Converters.StringEnumConverter() },
		Formatting = Newtonsoft.Json.Formatting.None,
	};

	public static Task PutAsJsonAsync<T>(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, string blobName, T value)
	{
		var json = JsonConvert.SerializeObject(value, JsonSerializerSettings);
		// GetBytes emits no byte order mark, so the UTF-8 GetString in GetJsonAsAsync reads back
		// exactly the text that was written here.
		return blobStorage.PutAsync(folder, blobName, Encoding.UTF8.GetBytes(json));
	}

	/// <summary>
	/// Guid.ToString() gives the 36-character lowercase hyphenated form. So this overload and the
	/// string overload called with id.ToString() address the same blob.
	/// </summary>
	public static Task PutAsJsonAsync<T>(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId, T value)
		=> blobStorage.PutAsJsonAsync(folder, blobId.ToString(), value);

	public static async Task<T?> GetJsonAsAsync<T>(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, string blobName)
	{
		var encoding = Encoding.UTF8;
		// The whole blob is loaded into memory before decoding, so this reads the complete JSON
		// text at once rather than streaming it.
		var bytes = await blobStorage.GetAsync(folder, blobName);
		var json = encoding.GetString(bytes);
		// Reading uses Newtonsoft's default settings, not the write settings, but its default enum
		// handling still accepts the quoted member names written by PutAsJsonAsync. A stored JSON
		// null yields null.
		return JsonConvert.DeserializeObject<T>(json);
	}

	public static Task<T?> GetJsonAsAsync<T>(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.GetJsonAsAsync<T>(folder, blobId.ToString());

	// The site names its blobs by entity id; these forward to the string-named members.
	public static Task<Stream> OpenReadAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.OpenReadAsync(folder, blobId.ToString());

	public static Task<Stream> OpenReadIfExistsAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.OpenReadIfExistsAsync(folder, blobId.ToString());

	public static Task<Stream> OpenWriteAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.OpenWriteAsync(folder, blobId.ToString());

	public static Task<BlobInfo> GetBlobInfoAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.GetBlobInfoAsync(folder, blobId.ToString());

	public static Task<bool> ExistsAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.ExistsAsync(folder, blobId.ToString());

	public static Task<byte[]> GetAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.GetAsync(folder, blobId.ToString());

	/// <summary>
	/// A null id throws InvalidOperationException from Value before the store is called.
	/// </summary>
	public static Task<byte[]> GetAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid? blobId)
		=> blobStorage.GetAsync(folder, blobId.Value.ToString());

	public static Task<byte[]> GetIfExistsAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.GetIfExistsAsync(folder, blobId.ToString());

	public static Task PutAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId, Stream stream)
		=> blobStorage.PutAsync(folder, blobId.ToString(), stream);

	public static Task PutAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId, byte[] content)
		=> blobStorage.PutAsync(folder, blobId.ToString(), content);

	public static Task DeleteAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.DeleteAsync(folder, blobId.ToString());

	public static Task DeleteIfExistsAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders folder, Guid blobId)
		=> blobStorage.DeleteIfExistsAsync(folder, blobId.ToString());

	/// <summary>
	/// The source id and the destination id are each converted with the same Guid format, so each
	/// one names a blob exactly as the single-id overloads would.
	/// </summary>
	public static Task CopyAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders sourceFolder, Guid sourceId, BlobStorageFolders destFolder, Guid destId)
		=> blobStorage.CopyAsync(sourceFolder, sourceId.ToString(), destFolder, destId.ToString());

	public static Task MoveAsync(this IBlobStorage<BlobStorageFolders> blobStorage, BlobStorageFolders sourceFolder, Guid sourceId, BlobStorageFolders destFolder, Guid destId)
		=> blobStorage.MoveAsync(sourceFolder, sourceId.ToString(), destFolder, destId.ToString());
}
