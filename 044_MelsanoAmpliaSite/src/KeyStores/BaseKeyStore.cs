using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// Base class for <see cref="IKeyStore"/> implementations.
/// </summary>
/// <typeparam name="TConfig">The type of the connection configuration</typeparam>
public abstract class BaseKeyStore<TConfig> : IKeyStore where TConfig : KeyStoreConfig
{
	#region Private Fields

	/// <summary>
	/// This stays null until Initialize runs. Until then Config and Name throw
	/// InvalidOperationException.
	/// </summary>
	private TConfig? config;

	/// <summary>
	/// Gets the root provider.
	/// </summary>
	public abstract Task<IKeyStoreCsp> ConnectRootAsync();

	#endregion Private Fields

	#region Public Properties

	/// <summary>
	/// Gets the key store configuration parameters.
	/// </summary>
	public TConfig Config => config ?? throw new InvalidOperationException("The key store has not been initialized");

	/// <summary>
	/// Gets the key store configuration parameters.
	/// </summary>
	KeyStoreConfig IKeyStore.Config => Config;

	public string Name => Config.Name;

	/// <inheritdoc />
	public virtual bool SupportsKeyDeletion => false;

	/// <inheritdoc />
	public virtual bool SupportsPartitionDeletion => false;

	/// <inheritdoc />
	public virtual bool SupportsPartitioning => false;

	/// <inheritdoc />
	public virtual bool SupportsGetDate => false;

	/// <inheritdoc />
	public virtual bool SupportsGetPartitionLockStatus => false;

	/// <inheritdoc />
	public virtual bool SupportsSetPartitionLockStatus => false;

	/// <inheritdoc />
	public virtual bool SupportsAes => false;

	/// <inheritdoc />
	public virtual HashAlgorithmName OtpDigestAlgorithm => throw new NotSupportedException();

	/// <inheritdoc />
	public virtual int OtpCodeSize => throw new NotSupportedException();

	/// <inheritdoc />
	public virtual int? MaxPinSize => null;

	#endregion Public Properties

	#region Public Methods

	/// <summary>
	/// Initializes the key store with the given configuration.
	/// </summary>
	/// <param name="config">The key store configuration.</param>
	/// <exception cref="ArgumentException">If the configuration is not of the
	/// type expected by the key store.</exception>
	public virtual void Initialize(KeyStoreConfig config)
	{
		// TConfig or any subclass of it is accepted, while any other configuration type throws
		// ArgumentException naming both types. A later call replaces the stored configuration.
		this.config = config as TConfig ?? throw new ArgumentException($"Configuration type mismatch -- " +
			$"expected: {typeof(TConfig).FullName}, actual: {config.GetType().FullName}");
	}

	/// <inheritdoc />
	public virtual Task<IKeyStorePartitionInfo> CreatePartitionAsync(string pin)
	{
		// The partition operations default to NotSupportedException to match SupportsPartitioning
		// and the related flags returning false. A subclass that overrides one of them should also
		// override its flag.
		throw new NotSupportedException();
	}

	/// <inheritdoc />
	public virtual Task<IKeyStoreCsp> ConnectPartitionPinAsync(IKeyStorePartitionInfo partitionInfo, string pin,
		bool bypassOtp = false, bool isLastAttempt = false)
	{
		throw new NotSupportedException();
	}

	/// <inheritdoc />
	public virtual Task<IKeyStoreCsp> ConnectPartitionPinOtpAsync(IKeyStorePartitionInfo partitionInfo, string pin,
		string? otpSeedName, string otpValue, int stepSeconds, int verificationWindow, bool isLastAttempt = false)
	{
		throw new NotSupportedException();
	}

	/// <inheritdoc />
	public virtual Task<IKeyStoreCsp> ConnectPartitionTokenAsync(IKeyStorePartitionInfo partitionInfo, string token)
	{
		throw new NotSupportedException();
	}

	/// <inheritdoc />
	public virtual Task DeletePartitionAsync(IKeyStorePartitionInfo partitionInfo)
	{
		throw new NotSupportedException();
	}

	/// <inheritdoc />
	public virtual Task<DateTimeOffset> GetDateAsync()
	{
		// This stays unsupported unless SupportsGetDate is overridden as well.
		throw new NotSupportedException();
	}

	/// <inheritdoc />
	public virtual Task<KeyStorePartitionLockStatus> GetPartitionLockStatusAsync(IKeyStorePartitionInfo partitionInfo)
	{
		// Lock status reading and setting are each paired with their own Supports flag, which
		// defaults to false.
		throw new NotSupportedException();
	}

	/// <inheritdoc />
	public virtual Task SetPartitionLockStatusAsync(IKeyStorePartitionInfo partitionInfo, bool newLockValue)
	{
		throw new NotSupportedException();
	}
	#endregion Public Methods
}
