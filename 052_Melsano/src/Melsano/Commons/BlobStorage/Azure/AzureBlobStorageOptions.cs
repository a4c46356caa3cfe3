/*
 * Settings for one Azure blob storage provider: connection, container, encryption switch.
 */
namespace Melsano.Commons.BlobStorage.Azure;

public class AzureBlobStorageOptions {

	public string ConnectionString { get; set; }

	public string ContainerName { get; set; }

	public bool EncryptionEnabled { get; set; }

}
