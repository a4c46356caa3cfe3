using Microsoft.Extensions.Configuration;

namespace Melsano.TelreTo.Site.Services;

/// <summary>Describes the configured blob storage provider, derived from the
/// <c>BlobStorage:Type</c> configuration value, so that services can tell whether
/// the provider loads whole blobs in memory.</summary>
public class BlobStorageProviderInfo
{
	/// <summary>The configured provider type, or <see langword="null"/> when none is configured.</summary>
	public string? ProviderType { get; }

	/// <summary>Reads the provider type from the application's configuration.</summary>
	public BlobStorageProviderInfo(IConfiguration configuration)
		: this(configuration["BlobStorage:Type"])
	{ }

	/// <summary>Builds the descriptor for a given provider type.</summary>
	public BlobStorageProviderInfo(string? providerType)
	{
		// Kept verbatim; the in-memory check compares it case-insensitively, so "gcp" and "GCP"
		// both count, and null or any other value counts as not loading whole blobs.
		this.ProviderType = providerType;
	}

	/// <summary>
	/// Whether the provider loads whole blobs in memory. Derived from the configured type
	/// instead of an interface member, so the storage abstraction stays unchanged.
	/// </summary>
	public virtual bool LoadsWholeBlobsInMemory =>
		string.Equals(this.ProviderType, "Gcp", StringComparison.OrdinalIgnoreCase) ||
		string.Equals(this.ProviderType, "Database", StringComparison.OrdinalIgnoreCase);
}
