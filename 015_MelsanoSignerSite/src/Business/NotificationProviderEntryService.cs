/*
 * Keeps a per-channel list of notification providers as database entries and lines it up with the
 * provider names that the email and SMS sender options list. It also serves the admin operations:
 * list, create, update, revert, delete, reorder, enable, test and monitor. Entries are
 * soft-deleted through IsDeleted. An appsettings-backed entry stores only its overrides of
 * appsettings values, while a UI-created entry stores its whole settings plus protected secrets.
 * Configuration changes follow one sequence: check the UI switch, load the entry through
 * requireEntryAsync, change it, record an entity event, call SaveChangesAsync on the shared
 * context, then have the configuration loader reload. Many operations only count entries whose
 * name is in getConfiguredNames at that moment, and the monitoring methods read attempt statistics
 * from the last 24 hours.
 */
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.NotificationProviders;
using Melsano.Spa.Engine;
using Melsano.Signer.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace Melsano.Signer.Site.Business
{
	public class NotificationProviderEntryService
	{
		/// <summary>
		/// Field name reported in the required-field error when TestAsync gets a blank or
		/// whitespace destination.
		/// </summary>
		private const string DestinationField = "Destination";
		/// <summary>
		/// GetErrorsAsync uses this when the caller gives no limit; any requested limit is clamped
		/// to the range 1 to MaxErrorsPageSize.
		/// </summary>
		private const int DefaultErrorsPageSize = 20;
		private const int MaxErrorsPageSize = 100;

		private readonly IOptionsMonitor<EmailSenderServicesOptions> _emailSenderServicesOptions;
		private readonly IOptionsMonitor<SmsSenderServicesOptions> _smsSenderServicesOptions;
		private readonly IConfiguration _configuration;
		private readonly IOptions<NotificationProvidersConfig> _notificationProvidersConfig;
		private readonly NotificationProviderConfigurationLoader _configurationLoader;
		private readonly NotificationProviderTestSender _testSender;
		private readonly NotificationProviderEntryRepository _notificationProviderEntryRepository;
		private readonly NotificationAttemptRepository _notificationAttemptRepository;
		/// <summary>
		/// Used only to resolve BusinessService each time an event is recorded; see the business
		/// property.
		/// </summary>
		private readonly IServiceProvider _serviceProvider;
		private readonly ITimeService _timeService;
		/// <summary>
		/// Every mutation here is persisted through SaveChangesAsync on this context, so the
		/// changes to entries loaded via the repositories only reach the database if those entries
		/// are tracked by this same context.
		/// </summary>
		private readonly AppDbContext _dbContext;
		private readonly ModelConverter _modelConverter;
		private readonly ExceptionBuilder _exception;

		/// <summary>
		/// Every NotificationChannel value. getConfiguredNames throws NotSupportedException for
		/// anything other than Email and Sms, so a new enum value also needs a case there, or
		/// EnsureProvidersRegisteredAsync and ReorderAsync will fail for it.
		/// </summary>
		private static readonly NotificationChannel[] channels = Enum.GetValues<NotificationChannel>();

		public NotificationProviderEntryService(
			IOptionsMonitor<EmailSenderServicesOptions> emailSenderServicesOptions,
			IOptionsMonitor<SmsSenderServicesOptions> smsSenderServicesOptions,
			IConfiguration configuration,
			IOptions<NotificationProvidersConfig> notificationProvidersConfig,
			NotificationProviderConfigurationLoader configurationLoader,
			NotificationProviderTestSender testSender,
			NotificationProviderEntryRepository notificationProviderEntryRepository,
			NotificationAttemptRepository notificationAttemptRepository,
			IServiceProvider serviceProvider,
			ITimeService timeService,
			AppDbContext dbContext,
			ModelConverter modelConverter,
			ExceptionBuilder exception)
		{
			_emailSenderServicesOptions = emailSenderServicesOptions;
			_smsSenderServicesOptions = smsSenderServicesOptions;
			_configuration = configuration;
			_notificationProvidersConfig = notificationProvidersConfig;
			_configurationLoader = configurationLoader;
			_testSender = testSender;
			_notificationProviderEntryRepository = notificationProviderEntryRepository;
			_notificationAttemptRepository = notificationAttemptRepository;
			_serviceProvider = serviceProvider;
			_timeService = timeService;
			_dbContext = dbContext;
			_modelConverter = modelConverter;
			_exception = exception;
		}

		/// <summary>
		/// Returns one model per non-deleted (channel, name) key, so if the repository returns
		/// duplicates, only the first of each key is shown. Statistics and authentication failures
		/// cover the 24 hours before now.
		/// </summary>
		public async Task<List<NotificationProviderEntryModel>> GetAllProviderEntriesAsync(CancellationToken ct = default)
		{
			var entries = (await _notificationProviderEntryRepository.GetAllAsync(ct))
				.Where(e => !e.IsDeleted)
				.ToList();

			var entriesPerKey = entries
				.GroupBy(e => new NotificationProviderKey(e.Channel, e.ProviderName))
				.ToDictionary(g => g.Key, g => g.First());

			var since = _timeService.GetDateNow().AddHours(-24);
			var statsMap = await _notificationAttemptRepository.GetSuccessRateByProviderAsync(since, ct);
			var authenticationFailures = await _notificationAttemptRepository.GetLastAuthenticationFailureByProviderAsync(since, ct);
			var baseConfiguration = _configurationLoader.BaseConfiguration;

			return entriesPerKey.Values.Select(entry =>
			{
				// The converter builds the base model; type, origin, catalog membership,
				// configuration error and last authentication failure are then set here from this
				// entry.
				var model = _modelConverter.ToModel(entry.Channel, entry.ProviderName, entriesPerKey, statsMap);
				var type = getEffectiveType(entry, baseConfiguration);

				model.ProviderType = type;
				model.Origin = getOrigin(entry);
				// False when the effective type, for example one taken from appsettings, has no
				// catalog definition; toDetails then returns empty Values and Secrets for it.
				model.IsInCatalog = NotificationProviderCatalog.Find(entry.Channel, type) != null;
				model.HasConfigurationError = _configurationLoader.HasConfigurationError(entry.Id);
				// Stays null when the provider had no authentication failure in the window.
				model.LastAuthenticationFailureDate = authenticationFailures
					.TryGetValue(new NotificationProviderKey(entry.Channel, entry.ProviderName), out var lastFailure) ? lastFailure : null;

				return model;
			}).ToList();
		}

		// Channels without a registered entry (not in appsettings, not UI-made) still
		// read the appsettings named services.
		public async Task<List<string>> GetEnabledProviderNamesAsync(
			NotificationChannel channel, CancellationToken ct = default)
		{
			// Example: configured [Default, Backup], live entries Default (Order 1, enabled),
			// Backup (Order 0, enabled) and Old (enabled but no longer configured) give [Backup,
			// Default]. Once any live entry exists, names without an entry are left out.
			var configuredNames = getConfiguredNames(channel);

			var entries = (await _notificationProviderEntryRepository.GetByChannelAsync(channel, ct))
				.Where(e => !e.IsDeleted)
				.ToList();

			if (entries.Count == 0)
			{
				return configuredNames;
			}

			// Matching is case-insensitive, so an entry named "backup" still matches a configured
			// "Backup".
			var configuredSet = configuredNames.ToHashSet(StringComparer.OrdinalIgnoreCase);

			return entries
				.Where(e => e.IsEnabled && configuredSet.Contains(e.ProviderName))
				.OrderBy(e => e.Order)
				.Select(e => e.ProviderName)
				.ToList();
		}

		public async Task EnsureProvidersRegisteredAsync(CancellationToken ct = default)
		{
			// Names are read from the options monitor once, so the stale pass and the insert pass
			// work from the same snapshot even if the options change in between.
			var namesByChannel = channels.ToDictionary(c => c, getConfiguredNames);
			var now = _timeService.GetDateNow();

			foreach (var (channel, configuredNames) in namesByChannel)
			{
				// Entries the repository reports as stale for the current names are soft-deleted,
				// not removed, so addMissing can revive them if the name comes back.
				var stale = await _notificationProviderEntryRepository
					.GetStaleAppSettingsEntriesAsync(channel, configuredNames, ct);

				foreach (var entry in stale)
				{
					entry.IsDeleted = true;
					entry.UpdatedDate = now;
				}
			}

			// This list includes soft-deleted rows, which addMissing needs in order to revive
			// entries instead of inserting duplicates.
			var existing = await _notificationProviderEntryRepository.GetAllAsync(ct);
			var toInsert = new List<NotificationProviderEntry>();

			foreach (var (channel, configuredNames) in namesByChannel)
			{
				addMissing(channel, configuredNames, existing, toInsert, now);
			}

			// Persists the soft-deletes and revived entries; brand-new entries are handed to the
			// repository afterwards, and only if there are any.
			await _dbContext.SaveChangesAsync(ct);

			if (toInsert.Count > 0)
			{
				await _notificationProviderEntryRepository.AddRangeAsync(toInsert, ct);
			}
		}

		/// <summary>
		/// Items give new positions for some or all of the visible entries, meaning live ones whose
		/// name is still configured. Unlisted ones keep their relative order and go after them.
		/// Example: A(0), B(1), C(2) with items [C→0, A→1] passes validation (two items, orders 0
		/// and 1) and B gets 2, giving C, A, B. An empty list simply renumbers all visible entries
		/// to 0..n-1.
		/// </summary>
		public async Task ReorderAsync(
			NotificationChannel channel, List<NotificationProviderEntryReorderItem> items, CancellationToken ct = default)
		{
			var configuredNames = getConfiguredNames(channel).ToHashSet(StringComparer.OrdinalIgnoreCase);

			// Sorting first keeps unlisted entries in their previous relative order when they are
			// renumbered below.
			var entries = (await _notificationProviderEntryRepository.GetByChannelAsync(channel, ct))
				.Where(e => !e.IsDeleted && configuredNames.Contains(e.ProviderName))
				.OrderBy(e => e.Order)
				.ToList();

			var byId = entries.ToDictionary(e => e.Id);

			validateReorderPayload(channel, items, byId);

			// Unlisted entries are picked out before any order changes, by id, so the new orders
			// don't affect the selection.
			var requestedIds = items.Select(i => i.Id).ToHashSet();
			var unlisted = entries.Where(e => !requestedIds.Contains(e.Id)).ToList();

			foreach (var item in items)
			{
				byId[item.Id].Order = item.Order;
			}

			for (var i = 0; i < unlisted.Count; i++)
			{
				unlisted[i].Order = items.Count + i;
			}

			await _dbContext.SaveChangesAsync(ct);
		}

		/// <summary>
		/// The entry must be live, on this channel and still configured. Enabling always succeeds;
		/// disabling fails if no other enabled configured entry would remain. No event is recorded
		/// and the loader isn't reloaded.
		/// </summary>
		public async Task SetEnabledAsync(NotificationChannel channel, Guid id, bool isEnabled, CancellationToken ct = default)
		{
			var configuredNames = getConfiguredNames(channel).ToHashSet(StringComparer.OrdinalIgnoreCase);
			var entry = await _notificationProviderEntryRepository.GetByIdAsync(id, ct);

			if (entry == null || entry.IsDeleted || entry.Channel != channel || !configuredNames.Contains(entry.ProviderName))
			{
				throw _exception.Api(ErrorCodes.NotificationChannelProviderNotFound, new { EntryId = id, Channel = channel });
			}

			if (!isEnabled && !await _notificationProviderEntryRepository.HasOtherEnabledAsync(channel, id, configuredNames, ct))
			{
				throw _exception.Api(ErrorCodes.NotificationChannelLastProviderDisabled, null);
			}

			entry.IsEnabled = isEnabled;
			await _dbContext.SaveChangesAsync(ct);
		}

		// === Configuration management ===

		public NotificationProviderCatalogModel GetCatalog()
		{
			return new NotificationProviderCatalogModel
			{
				IsUiConfigurationEnabled = _notificationProvidersConfig.Value.EnableUiConfiguration,
				ManualUrl = _notificationProvidersConfig.Value.ManualUrl,
				Types = NotificationProviderCatalog.Types.Select(t => new NotificationProviderTypeModel
				{
					Channel = t.Channel,
					Type = t.Type,
					Fields = t.Fields.Select(f => new NotificationProviderFieldModel
					{
						Key = f.Key,
						Kind = f.Kind,
						Required = f.Required,
						DefaultValue = f.DefaultValue,
						Options = f.Options?.ToList()
					}).ToList()
				}).ToList()
			};
		}

		/// <summary>
		/// Not guarded by the UI configuration switch, so details stay readable when UI editing is
		/// off.
		/// </summary>
		public async Task<NotificationProviderDetailsModel> GetDetailsAsync(
			NotificationChannel channel, Guid id, CancellationToken ct = default)
		{
			var entry = await requireEntryAsync(channel, id, ct);

			return toDetails(entry);
		}

		/// <summary>
		/// The name is trimmed and must be valid for the channel. It must also not be used by a
		/// live entry, a configured name or a child of the channel's base configuration section. A
		/// soft-deleted entry with the same name is reused, keeping its Id.
		/// </summary>
		public async Task<NotificationProviderDetailsModel> CreateAsync(
			NotificationChannel channel, NotificationProviderSaveRequest request, CancellationToken ct = default)
		{
			ensureUiConfigurationEnabled();

			var catalogType = requireCatalogType(channel, request.ProviderType);
			var providerName = request.ProviderName?.Trim();

			if (!NotificationProviderCatalog.IsValidProviderName(channel, providerName))
			{
				throw _exception.Api(ErrorCodes.NotificationChannelProviderNameInvalid, new { ProviderName = providerName });
			}

			var existing = await _notificationProviderEntryRepository.GetByNameAsync(channel, providerName, ct);
			var baseConfiguration = _configurationLoader.BaseConfiguration;

			if ((existing != null && !existing.IsDeleted)
				|| getConfiguredNames(channel).Contains(providerName, StringComparer.OrdinalIgnoreCase)
				|| baseConfiguration.HasSectionChild(channel, providerName))
			{
				throw _exception.Api(ErrorCodes.NotificationChannelProviderNameInUse, new { ProviderName = providerName });
			}

			// With no appsettings fallback, every non-empty submitted value is stored, and blank
			// fields are simply not stored.
			var settings = buildSettings(catalogType, request, _ => null);
			// An empty stored set means only secrets submitted now, and non-empty, are kept.
			var secrets = mergeSecrets(catalogType, new Dictionary<string, string>(), request.Secrets);

			validateRequiredFields(catalogType, settings, secrets, _ => null);

			var entry = existing ?? new NotificationProviderEntry
			{
				Id = Guid.NewGuid(),
				Channel = channel,
				ProviderName = providerName!
			};

			// Places the provider after all other live entries on the channel. Example: other
			// orders 0 and 2 give 3, and no other entries give -1 + 1 = 0.
			entry.Order = (await _notificationProviderEntryRepository.GetByChannelAsync(channel, ct))
				.Where(e => !e.IsDeleted && e.Id != entry.Id)
				.Select(e => e.Order)
				.DefaultIfEmpty(-1)
				.Max() + 1;

			entry.IsCreatedFromUi = true;
			entry.IsDeleted = false;
			entry.IsEnabled = true;
			entry.ProviderType = catalogType.Type;
			entry.SettingsJson = NotificationProviderConfigurationLoader.SerializeSettings(settings);
			entry.ProtectedSecrets = _configurationLoader.ProtectSecrets(secrets);
			entry.UpdatedDate = _timeService.GetDateNow();

			if (existing == null)
			{
				_notificationProviderEntryRepository.Add(entry);
			}

			addEvent(EventTypes.NotificationProviderAdded, entry);

			await _dbContext.SaveChangesAsync(ct);

			// Reload runs after the save so the loader rebuilds from the persisted row.
			await _configurationLoader.ReloadAfterSaveAsync(ct);

			return toDetails(entry);
		}

		/// <summary>
		/// The target type defaults to the current effective type. For an appsettings entry, only
		/// differences from appsettings are stored and its type can't change, while a UI entry may
		/// switch type but then loses its stored secrets.
		/// </summary>
		public async Task<NotificationProviderDetailsModel> UpdateAsync(
			NotificationChannel channel, Guid id, NotificationProviderSaveRequest request, CancellationToken ct = default)
		{
			ensureUiConfigurationEnabled();

			var entry = await requireEntryAsync(channel, id, ct);

			var baseConfiguration = _configurationLoader.BaseConfiguration;
			var existingType = getEffectiveType(entry, baseConfiguration);
			var targetType = string.IsNullOrEmpty(request.ProviderType) ? existingType : request.ProviderType;

			// A provider from appsettings keeps its configured type.
			if (!entry.IsCreatedFromUi && !string.Equals(targetType, existingType, StringComparison.OrdinalIgnoreCase))
			{
				throw _exception.Api(ErrorCodes.NotificationChannelProviderTypeChangeNotAllowed,
					new { ProviderName = entry.ProviderName, ConfiguredType = existingType });
			}

			var catalogType = requireCatalogType(channel, targetType);

			Func<string, string?> baseValueOf = entry.IsCreatedFromUi
				? _ => null
				: key => baseConfiguration.GetProviderValue(channel, entry.ProviderName, key);

			var settings = buildSettings(catalogType, request, baseValueOf);
			// Stored secrets are reused only when the type is unchanged, because another type's
			// secret fields may differ.
			var storedSecrets = isSameType(catalogType, existingType) ? tryUnprotectSecrets(entry) : new();
			var secrets = mergeSecrets(catalogType, storedSecrets, request.Secrets);

			validateRequiredFields(catalogType, settings, secrets, baseValueOf);

			var hasOverrides = settings.Count > 0 || secrets.Count > 0;

			// An appsettings entry with no overrides left stores ProviderType null, which makes
			// getOrigin report it as AppSettings again rather than Overridden.
			entry.ProviderType = (entry.IsCreatedFromUi || hasOverrides) ? catalogType.Type : null;
			entry.SettingsJson = NotificationProviderConfigurationLoader.SerializeSettings(settings);
			entry.ProtectedSecrets = _configurationLoader.ProtectSecrets(secrets);
			entry.UpdatedDate = _timeService.GetDateNow();

			addEvent(EventTypes.NotificationProviderUpdated, entry);

			await _dbContext.SaveChangesAsync(ct);

			await _configurationLoader.ReloadAfterSaveAsync(ct);

			return toDetails(entry);
		}

		/// <summary>
		/// Only UI-created entries can be deleted. An enabled one may only go if another enabled
		/// configured entry exists. The row is kept, soft-deleted and with secrets dropped, so
		/// CreateAsync or addMissing can reuse it.
		/// </summary>
		public async Task DeleteAsync(NotificationChannel channel, Guid id, CancellationToken ct = default)
		{
			ensureUiConfigurationEnabled();

			var entry = await requireEntryAsync(channel, id, ct);

			if (!entry.IsCreatedFromUi)
			{
				throw _exception.Api(ErrorCodes.NotificationChannelProviderNotCreatedFromUi, new { ProviderName = entry.ProviderName });
			}

			if (entry.IsEnabled && !await _notificationProviderEntryRepository.HasOtherEnabledAsync(
					channel, id, getConfiguredNames(channel), ct))
			{
				throw _exception.Api(ErrorCodes.NotificationChannelLastProviderDisabled, null);
			}

			entry.IsDeleted = true;
			entry.IsEnabled = false;
			entry.ProtectedSecrets = null;
			entry.UpdatedDate = _timeService.GetDateNow();

			addEvent(EventTypes.NotificationProviderDeleted, entry);

			await _dbContext.SaveChangesAsync(ct);

			await _configurationLoader.ReloadAfterSaveAsync(ct);
		}

		// An appsettings entry stops overriding: the type and the overrides go; its enabled state
		// and its position are kept.
		public async Task<NotificationProviderDetailsModel> RevertAsync(
			NotificationChannel channel, Guid id, CancellationToken ct = default)
		{
			ensureUiConfigurationEnabled();

			// A UI-created entry has no appsettings values to fall back to, so it is rejected;
			// after a revert getOrigin reports AppSettings.
			var entry = await requireEntryAsync(channel, id, ct);

			if (entry.IsCreatedFromUi)
			{
				throw _exception.Api(ErrorCodes.NotificationChannelProviderNoOverrides, new { ProviderName = entry.ProviderName });
			}

			entry.ProviderType = null;
			entry.SettingsJson = null;
			entry.ProtectedSecrets = null;
			entry.UpdatedDate = _timeService.GetDateNow();

			addEvent(EventTypes.NotificationProviderReverted, entry);

			await _dbContext.SaveChangesAsync(ct);

			await _configurationLoader.ReloadAfterSaveAsync(ct);

			return toDetails(entry);
		}

		/// <summary>
		/// Sends a test message with the configuration the request would produce, without changing
		/// any entry. With no Id, the submitted type and values are tested alone: there is no
		/// appsettings fallback and no stored secrets, and the event is recorded against
		/// Guid.Empty.
		/// </summary>
		public async Task<NotificationProviderTestResult> TestAsync(
			NotificationChannel channel, NotificationProviderTestRequest request, CancellationToken ct = default)
		{
			var destination = request.Destination?.Trim();

			if (string.IsNullOrEmpty(destination))
			{
				throw _exception.Api(ErrorCodes.NotificationChannelFieldRequired, new { Field = DestinationField });
			}

			NotificationProviderEntry? entry = null;

			if (request.Id != null)
			{
				entry = await requireEntryAsync(channel, request.Id.Value, ct);
			}

			var baseConfiguration = _configurationLoader.BaseConfiguration;
			// An empty request type with a known entry uses the entry's effective type; otherwise
			// the request type is used, and a null or unknown one makes requireCatalogType throw.
			var effectiveType = string.IsNullOrEmpty(request.ProviderType) && entry != null
				? getEffectiveType(entry, baseConfiguration)
				: request.ProviderType;
			var catalogType = requireCatalogType(channel, effectiveType);

			Func<string, string?> baseValueOf = entry is { IsCreatedFromUi: false }
				? key => baseConfiguration.GetProviderValue(channel, entry.ProviderName, key)
				: _ => null;

			var settings = buildSettings(catalogType, request, baseValueOf);
			// Stored secrets are reused only when the tested type matches the entry's effective
			// type.
			var storedSecrets = (entry != null && isSameType(catalogType, getEffectiveType(entry, baseConfiguration))) ? tryUnprotectSecrets(entry) : new();
			var secrets = mergeSecrets(catalogType, storedSecrets, request.Secrets);

			var flat = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
			var effectiveSecrets = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

			// Each catalog field takes its override or secret, falling back to appsettings. An
			// explicitly cleared override (stored null) hides the appsettings value, and empty
			// values are left out of the flattened configuration.
			foreach (var field in catalogType.Fields)
			{
				var target = field.IsSecret ? effectiveSecrets : flat;
				var value = effectiveValue(field, settings, secrets, baseValueOf);

				if (!string.IsNullOrEmpty(value))
				{
					target[field.Key] = value;
				}
			}

			var emittedType = entry != null
				? NotificationProviderConfigurationLoader.GetEmittedType(entry, catalogType, baseConfiguration)
				: catalogType.Type;

			// The test configuration is flattened under the service name "Default" whatever the
			// entry is called.
			var flatConfiguration = NotificationProviderCatalog.Flatten(channel, "Default", emittedType, flat, effectiveSecrets);

			NotificationProviderTestResult result;

			try
			{
				await _testSender.SendAsync(channel, flatConfiguration, destination!, ct);

				result = new NotificationProviderTestResult { Success = true };
			}
			// Cancellation of this request must propagate; other errors become a failed result.
			catch (OperationCanceledException) when (ct.IsCancellationRequested)
			{
				throw;
			}
			catch (Exception ex)
			{
				result = new NotificationProviderTestResult
				{
					Success = false,
					ErrorMessage = NotificationErrorSanitizer.Sanitize(describe(ex), _configurationLoader.KnownSecretValues
						.Concat(effectiveSecrets.Values)),
					FailureKind = NotificationFailureClassifier.Classify(ex)
				};
			}

			// Recorded for both success and failure, since a failed send has already become a
			// result instead of an exception.
			addEvent(EventTypes.NotificationProviderTested, entry?.Id ?? Guid.Empty,
				new { Channel = channel, ProviderName = entry?.ProviderName ?? request.ProviderName, ProviderType = catalogType.Type, Success = result.Success });

			await _dbContext.SaveChangesAsync(ct);

			return result;
		}

		/// <summary>
		/// Follows the InnerException chain and skips empty and repeated messages. Example: "Send
		/// failed" wrapping "Auth failed" wrapping "Auth failed" gives "Send failed -&gt; Auth
		/// failed".
		/// </summary>
		private static string describe(Exception ex)
		{
			var messages = new List<string>();
			var current = ex;

			while (current != null)
			{
				if (!string.IsNullOrEmpty(current.Message) && !messages.Contains(current.Message))
				{
					messages.Add(current.Message);
				}

				current = current.InnerException;
			}

			return string.Join(" -> ", messages);
		}

		// === Monitoring ===

		public async Task<List<NotificationChannelSummaryModel>> GetSummaryAsync(CancellationToken ct = default)
		{
			var since = _timeService.GetDateNow().AddHours(-24);
			var stats = await _notificationAttemptRepository.GetStatsByProviderAsync(since, ct);

			return channels.Select(channel =>
			{
				var channelStats = stats.Where(s => s.Channel == channel).ToList();
				var total = channelStats.Sum(s => s.Total);
				var successes = channelStats.Sum(s => s.Successes);
				var authFailures = channelStats.Sum(s => s.AuthenticationFailures);

				return new NotificationChannelSummaryModel
				{
					Channel = channel,
					Total = total,
					Successes = successes,
					Failures = total - successes,
					AuthenticationFailures = authFailures,
					ProvidersWithAuthenticationFailure = channelStats
						.Where(s => s.AuthenticationFailures > 0 && s.ProviderName != null)
						.Select(s => s.ProviderName!)
						.OrderBy(n => n)
						.ToList()
				};
			}).ToList();
		}

		public async Task<NotificationErrorPageModel> GetErrorsAsync(
			NotificationChannel channel, DateTimeOffset? beforeDate, Guid? beforeId, int? limit, CancellationToken ct = default)
		{
			// Examples: limit null gives 20, limit 0 gives 1 and limit 500 gives 100.
			var pageSize = Math.Clamp(limit ?? DefaultErrorsPageSize, 1, MaxErrorsPageSize);
			// One extra row is fetched only to learn whether another page exists; it is never
			// returned.
			var attempts = await _notificationAttemptRepository.GetFailuresPageAsync(channel, beforeDate, beforeId, pageSize + 1, ct);
			var hasMore = attempts.Count > pageSize;

			var items = attempts.Take(pageSize).Select(a => new NotificationErrorModel
			{
				Id = a.Id,
				Channel = a.Channel,
				ProviderName = a.ProviderName,
				AttemptDate = a.AttemptDate,
				FailureKind = a.FailureKind,
				ErrorMessage = _configurationLoader.SanitizeErrorMessage(a.ErrorMessage)
			}).ToList();

			// The cursor is the last returned item's date and id, passed back as
			// beforeDate/beforeId for the next page; both are null on the last page.
			return new NotificationErrorPageModel
			{
				Items = items,
				NextBeforeDate = hasMore ? items[^1].AttemptDate : null,
				NextBeforeId = hasMore ? items[^1].Id : null
			};
		}

		// === Helpers ===

		private void ensureUiConfigurationEnabled()
		{
			if (!_notificationProvidersConfig.Value.EnableUiConfiguration)
			{
				throw _exception.Api(ErrorCodes.NotificationChannelUiConfigurationDisabled, null);
			}
		}

		private NotificationProviderCatalogType requireCatalogType(NotificationChannel channel, string? providerType)
		{
			return NotificationProviderCatalog.Find(channel, providerType)
				?? throw _exception.Api(ErrorCodes.NotificationChannelProviderTypeInvalid, new { ProviderType = providerType, Channel = channel });
		}

		/// <summary>
		/// Unlike SetEnabledAsync and ReorderAsync, this doesn't require the name to still be
		/// configured, so entries whose appsettings name has gone can still be read, tested or
		/// edited.
		/// </summary>
		private async Task<NotificationProviderEntry> requireEntryAsync(
			NotificationChannel channel, Guid id, CancellationToken ct)
		{
			var entry = await _notificationProviderEntryRepository.GetByIdAsync(id, ct);

			if (entry == null || entry.IsDeleted || entry.Channel != channel)
			{
				throw _exception.Api(ErrorCodes.NotificationChannelProviderNotFound, new { EntryId = id, Channel = channel });
			}

			return entry;
		}

		/// <summary>
		/// UI-created gives Created; otherwise a stored ProviderType means overrides exist
		/// (Overridden), and null means pure AppSettings.
		/// </summary>
		private static NotificationProviderOrigin getOrigin(NotificationProviderEntry entry)
		{
			return !entry.IsCreatedFromUi
				? (entry.ProviderType == null ? NotificationProviderOrigin.AppSettings : NotificationProviderOrigin.Overridden)
				: NotificationProviderOrigin.Created;
		}

		/// <summary>
		/// A stored type always wins. Otherwise the appsettings type is matched against the
		/// catalog, falling back to the catalog's own derivation of the effective configured type.
		/// </summary>
		private static string getEffectiveType(NotificationProviderEntry entry, NotificationProviderBaseConfiguration baseConfiguration)
		{
			if (entry.ProviderType != null)
			{
				return entry.ProviderType;
			}

			var configuredType = baseConfiguration.GetConfiguredType(entry.Channel, entry.ProviderName);

			return NotificationProviderCatalog.FindByConfiguredType(entry.Channel, entry.ProviderName, configuredType)?.Type
				?? NotificationProviderCatalog.GetEffectiveConfiguredType(entry.Channel, entry.ProviderName, configuredType);
		}

		/// <summary>
		/// Secret values are never returned, only whether they are stored, come from appsettings
		/// (appsettings entries only) or are missing. Secrets that can't be unprotected show as not
		/// stored.
		/// </summary>
		private NotificationProviderDetailsModel toDetails(NotificationProviderEntry entry)
		{
			var baseConfiguration = _configurationLoader.BaseConfiguration;
			var type = getEffectiveType(entry, baseConfiguration);
			var catalogType = NotificationProviderCatalog.Find(entry.Channel, type);
			var storedSettings = NotificationProviderConfigurationLoader.DeserializeSettings(entry.SettingsJson);
			var protectedSecrets = tryUnprotectSecrets(entry);
			var hasBaseFallback = !entry.IsCreatedFromUi;

			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var secrets = new Dictionary<string, NotificationProviderSecretState>(StringComparer.OrdinalIgnoreCase);

			foreach (var field in catalogType?.Fields ?? [])
			{
				if (field.IsSecret)
				{
					secrets[field.Key] = protectedSecrets.ContainsKey(field.Key) ? NotificationProviderSecretState.Stored
						: hasBaseFallback && !string.IsNullOrEmpty(baseConfiguration.GetProviderValue(entry.Channel, entry.ProviderName, field.Key))
							? NotificationProviderSecretState.AppSettings : NotificationProviderSecretState.NotConfigured;
				}
				else
				{
					// A stored override wins even when it is null (explicitly cleared), so the
					// appsettings value isn't shown for that field.
					values[field.Key] = storedSettings.TryGetValue(field.Key, out var value) ? value
						: hasBaseFallback ? baseConfiguration.GetProviderValue(entry.Channel, entry.ProviderName, field.Key) : null;
				}
			}

			return new NotificationProviderDetailsModel
			{
				Id = entry.Id,
				Channel = entry.Channel,
				ProviderName = entry.ProviderName,
				ProviderType = type,
				Origin = getOrigin(entry),
				IsEnabled = entry.IsEnabled,
				IsInCatalog = catalogType != null,
				HasConfigurationError = _configurationLoader.HasConfigurationError(entry.Id),
				Values = values,
				Secrets = secrets
			};
		}

		/// <summary>
		/// Example with appsettings Host "a": submitting "a" stores nothing, "b" stores "b", a
		/// blank stores null as an override, and leaving Host out stores nothing so it keeps
		/// following appsettings. The comparison with the base value is case-sensitive.
		/// </summary>
		private static Dictionary<string, string?> buildSettings(
			NotificationProviderCatalogType catalogType, NotificationProviderSaveRequest request, Func<string, string?> baseValueOf)
		{
			var settings = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

			foreach (var field in catalogType.NonSecretFields)
			{
				var submitted = request.Values?.FirstOrDefault(v => string.Equals(v.Key, field.Key, StringComparison.OrdinalIgnoreCase));
				var value = submitted?.Value?.Trim();
				var baseValue = baseValueOf(field.Key);

				if (!string.IsNullOrEmpty(value))
				{
					// Only store differences from appsettings, so future appsettings changes keep flowing.
					if (value != baseValue)
					{
						settings[field.Key] = value;
					}
				}
				else if (submitted?.Key != null && !string.IsNullOrEmpty(baseValue))
				{
					// Explicitly cleared: store an empty override.
					settings[field.Key] = null;
				}
			}

			return settings;
		}

		/// <summary>
		/// Presence of the key decides, not its value, so a null override blocks the appsettings
		/// fallback.
		/// </summary>
		private static string? effectiveValue(
			NotificationProviderCatalogField field, Dictionary<string, string?> settings,
			Dictionary<string, string?> secrets, Func<string, string?> baseValueOf)
		{
			var source = field.IsSecret ? secrets : settings;

			return source.TryGetValue(field.Key, out var value) ? value : baseValueOf(field.Key);
		}

		private static bool isSameType(NotificationProviderCatalogType catalogType, string? type)
		{
			return string.Equals(catalogType.Type, type, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Only the catalog's secret fields are kept. A blank or omitted submission keeps the
		/// stored value, so a secret can't be cleared this way. Example: stored ApiKey "x" with
		/// submitted ApiKey "" keeps "x".
		/// </summary>
		private static Dictionary<string, string> mergeSecrets(
			NotificationProviderCatalogType catalogType, Dictionary<string, string> storedSecrets, Dictionary<string, string?>? submittedSecrets)
		{
			var secrets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			foreach (var field in catalogType.SecretFields)
			{
				var submitted = submittedSecrets?.FirstOrDefault(s => string.Equals(s.Key, field.Key, StringComparison.OrdinalIgnoreCase)).Value;
				// Omitted means keep the stored secret.
				var value = !string.IsNullOrEmpty(submitted) ? submitted : storedSecrets.GetValueOrDefault(field.Key);

				if (!string.IsNullOrEmpty(value))
				{
					secrets[field.Key] = value!;
				}
			}

			return secrets;
		}

		/// <summary>
		/// The first required field with no effective value aborts with its key. A required field
		/// explicitly cleared by an override fails even when appsettings has a value.
		/// </summary>
		private void validateRequiredFields(
			NotificationProviderCatalogType catalogType, Dictionary<string, string?> settings,
			Dictionary<string, string> secrets, Func<string, string?> baseValueOf)
		{
			foreach (var field in catalogType.Fields.Where(f => f.Required))
			{
				if (string.IsNullOrEmpty(effectiveValue(field, settings, secrets, baseValueOf)))
				{
					throw _exception.Api(ErrorCodes.NotificationChannelFieldRequired, new { Field = field.Key });
				}
			}
		}

		/// <summary>
		/// Only cryptographic and JSON failures are absorbed; callers then see no stored secrets,
		/// and other exceptions propagate.
		/// </summary>
		private Dictionary<string, string> tryUnprotectSecrets(NotificationProviderEntry entry)
		{
			try
			{
				return _configurationLoader.UnprotectSecrets(entry.ProtectedSecrets);
			}
			catch (Exception ex) when (ex is CryptographicException or JsonException)
			{
				// Stored secrets from another environment/data protection key are not recoverable.
				return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Ids must be visible entries of the channel and unique. Orders must be unique and within
		/// 0..items.Count-1, so together they form exactly the numbers 0 to Count-1.
		/// </summary>
		private void validateReorderPayload(
			NotificationChannel channel, List<NotificationProviderEntryReorderItem> items, Dictionary<Guid, NotificationProviderEntry> byId)
		{
			var seenIds = new HashSet<Guid>();
			var seenOrders = new HashSet<int>();

			foreach (var item in items)
			{
				if (!byId.ContainsKey(item.Id))
				{
					throw _exception.Api(ErrorCodes.NotificationChannelProviderNotFound, new { EntryId = item.Id, Channel = channel });
				}

				if (!seenIds.Add(item.Id))
				{
					throw _exception.Api(ErrorCodes.NotificationChannelReorderInvalid, new { Id = item.Id });
				}

				if (item.Order < 0 || item.Order >= items.Count)
				{
					throw _exception.Api(ErrorCodes.NotificationChannelOrderOutOfRange, new { Id = item.Id, Order = item.Order, Max = items.Count - 1 });
				}

				if (!seenOrders.Add(item.Order))
				{
					throw _exception.Api(ErrorCodes.NotificationChannelReorderInvalid, new { Order = item.Order });
				}
			}
		}

		private static void addMissing(
			NotificationChannel channel, List<string> configuredNames,
			List<NotificationProviderEntry> existing, List<NotificationProviderEntry> toInsert, DateTimeOffset now)
		{
			// Includes soft-deleted rows; two entries of the channel whose names differ only by
			// case would make ToDictionary throw.
			var byName = existing.Where(e => e.Channel == channel).ToDictionary(e => e.ProviderName, StringComparer.OrdinalIgnoreCase);
			// New and revived entries are appended after the highest live order, in
			// configured-name order. Example: live orders 0 and 1 with a missing name give it 2.
			var nextOrder = existing.Where(e => e.Channel == channel && !e.IsDeleted).Select(e => e.Order).DefaultIfEmpty(-1).Max() + 1;

			foreach (var name in configuredNames)
			{
				if (!byName.TryGetValue(name, out var entry))
				{
					toInsert.Add(new NotificationProviderEntry
					{
						Channel = channel,
						ProviderName = name,
						IsEnabled = true,
						Order = nextOrder++,
						UpdatedDate = now
					});
				}
				else if (entry.IsDeleted)
				{
					// Reappeared in appsettings: a deleted UI entry returns as a new provider of that name.
					if (entry.IsCreatedFromUi)
					{
						// The revived entry becomes a plain appsettings entry. An appsettings
						// entry soft-deleted as stale only loses IsDeleted, keeping its enabled
						// state and overrides.
						entry.IsCreatedFromUi = false;
						entry.IsEnabled = true;
						entry.ProviderType = null;
						entry.SettingsJson = null;
						entry.ProtectedSecrets = null;
					}

					entry.IsDeleted = false;
					entry.Order = nextOrder++;
					entry.UpdatedDate = now;
				}
			}
		}

		/// <summary>
		/// ProviderType in the details is the stored one, so it is null for an entry without
		/// overrides.
		/// </summary>
		private void addEvent(EventTypes type, NotificationProviderEntry entry)
		{
			addEvent(type, entry.Id, new { Channel = entry.Channel, entry.ProviderName, entry.ProviderType });
		}

		private void addEvent(EventTypes type, Guid entryId, object details)
		{
			business.AddEntityEvent(type, EntityTypes.NotificationProviderEntry, entryId,
				SubscriptionSpecifier.Root, JsonConvert.SerializeObject(details));
		}

		/// <summary>
		/// Resolved from the service provider on each access, not injected.
		/// </summary>
		private BusinessService business => _serviceProvider.GetRequiredService<BusinessService>();

		/// <summary>
		/// CurrentValue is read on every call, so changes to the sender options apply without a
		/// restart.
		/// </summary>
		private List<string> getConfiguredNames(NotificationChannel channel)
		{
			return channel switch
			{
				NotificationChannel.Email => withDefault(channel, _emailSenderServicesOptions.CurrentValue.HasDefaultNamedService, _emailSenderServicesOptions.CurrentValue.NamedServices),
				NotificationChannel.Sms => withDefault(channel, _smsSenderServicesOptions.CurrentValue.HasDefaultNamedService, _smsSenderServicesOptions.CurrentValue.NamedServices),
				_ => throw new NotSupportedException($"Unsupported notification channel {channel}")
			};
		}

		/// <summary>
		/// Example: with a default service, named [A, B], and only the section's "A:Type" key set,
		/// this returns [Default, A]; with no named list it returns just [Default]. Without a
		/// default service it returns a copy of the named list, or an empty list.
		/// </summary>
		private List<string> withDefault(NotificationChannel channel, bool hasDefaultNamedService, List<string>? namedServices)
		{
			if (!hasDefaultNamedService)
			{
				return namedServices?.ToList() ?? [];
			}

			var section = NotificationProviderCatalog.GetSection(channel);

			// With a default service, named services only count when their section declares a type.
			return namedServices?
				.Where(name => !string.IsNullOrEmpty(_configuration[$"{section}:{name}:Type"]))
				.Prepend("Default")
				.ToList() ?? ["Default"];
		}
	}
}
