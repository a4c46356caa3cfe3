namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// Represents the lock status of a key store partition.
/// </summary>
/// <param name="IsLocked">Whether the partition is locked.</param>
/// <param name="FailedAttempts">Number of failed attempts.</param>
public record KeyStorePartitionLockStatus(bool IsLocked, int FailedAttempts);
