/*
 * Reads and changes the instance-wide electronic signature mode, which comes from a stored setting
 * when that parses and from configuration otherwise. GetModeAsync goes through the shared
 * ElectronicSignatureModeCache, while GetAsync always reads fresh and also reports where the mode
 * came from. SetAsync checks the timestamper precondition and writes the setting. It also records
 * an entity event and change notifications in the same DbContext and saves once. Only then does it
 * invalidate the cache and enqueue the notifications.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services;

public class ElectronicSignatureModeService
{
    private readonly SettingService                              settingService;
    private readonly SettingRepository                           settingRepository;
    private readonly BusinessService                             businessService;
    private readonly AppDbContext                                dbContext;
    private readonly ExceptionBuilder                            exception;
    private readonly IOptions<ElectronicSignatureConfig>         electronicSignatureConfig;
    private readonly IOptions<TimestamperConfig>                 timestamperConfig;
    private readonly ILogger<ElectronicSignatureModeService>     logger;
    private readonly InstanceSignatureCertificateNotifier        notifier;
    private readonly ElectronicSignatureModeCache                cache;

    public ElectronicSignatureModeService(
        SettingService                              settingService,
        SettingRepository                           settingRepository,
        BusinessService                             businessService,
        AppDbContext                                dbContext,
        ExceptionBuilder                            exception,
        IOptions<ElectronicSignatureConfig>         electronicSignatureConfig,
        IOptions<TimestamperConfig>                 timestamperConfig,
        ILogger<ElectronicSignatureModeService>     logger,
        InstanceSignatureCertificateNotifier        notifier,
        ElectronicSignatureModeCache                cache)
    {
        this.settingService            = settingService;
        this.settingRepository         = settingRepository;
        this.businessService           = businessService;
        this.dbContext                 = dbContext;
        this.exception                 = exception;
        this.electronicSignatureConfig = electronicSignatureConfig;
        this.timestamperConfig         = timestamperConfig;
        this.logger                    = logger;
        this.notifier                  = notifier;
        this.cache                     = cache;
    }

    public bool IsTimestamperEnabled => timestamperConfig.Value.Enabled;

    public Task<Api.ElectronicSignatureModes> GetModeAsync()
    {
        return cache.GetOrLoadAsync(async () =>
        {
            var (mode, _) = await GetAsync();
            return mode;
        });
    }

    public async Task<(Api.ElectronicSignatureModes Mode, ElectronicSignatureModeSources Source)> GetAsync()
    {
        var         value = await settingService.GetValueAsync<string>(Settings.ElectronicSignatureMode);
        Api.ElectronicSignatureModes mode;
        // Any non-empty value that Enum.TryParse accepts wins, with SuperAdmin as the source; for
        // example, "Automatic". A null or empty value, or an unknown name such as "Foo", falls
        // back to the configured mode.
        if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out mode))
        {
            return (mode, ElectronicSignatureModeSources.SuperAdmin);
        }

        mode = electronicSignatureConfig.Value.Mode;
        return (mode, ElectronicSignatureModeSources.Config);
    }

    public async Task SetAsync(Api.ElectronicSignatureModes mode)
    {
        // Automatic mode needs the timestamper. The check runs before anything is read or written,
        // so a rejected call changes nothing.
        if (mode == Api.ElectronicSignatureModes.Automatic  &&  !IsTimestamperEnabled)
        {
            throw exception.Api(ErrorCodes.UnableToSwitchToAutomaticElectronicSignatureMode);
        }

        var (currentMode, currentSource) = await GetAsync();
        // The call is skipped only when the stored setting already holds this mode. If the same
        // mode came from config, the write still happens: the value becomes a SuperAdmin setting
        // and the event is raised.
        if (currentSource == ElectronicSignatureModeSources.SuperAdmin  &&  currentMode == mode)
        {
            return;
        }

        await settingService.SetSettingAsync(Settings.ElectronicSignatureMode, mode.ToString());
        // The lookup runs after SetSettingAsync so that the event can point at the setting row
        // even before it is saved.
        var settingRowId = await getSettingRowIdAsync();
        businessService.AddEntityEvent(
            Api.EventTypes.InstanceElectronicSignatureModeChanged,
            Api.EntityTypes.Setting,
            settingRowId,
            SubscriptionSpecifier.Root,
            $"electronic signature mode: {currentMode} ({currentSource}) -> {mode}");
        var notifications = await notifier.AddChangeNotificationsAsync(
            InstanceSignatureCertificateChangeKinds.ModeChanged, null, mode);

        // One save commits the setting, the event and the notification rows together. The cache is
        // cleared only afterwards so that later reloads read the saved value. Notifications are
        // queued only once the change is stored.
        await dbContext.SaveChangesAsync();
        cache.Invalidate();
        notifier.Enqueue(notifications);
        logger.LogInformation("Electronic signature mode changed from {PreviousMode} ({PreviousSource}) to {Mode}", currentMode, currentSource, mode);
    }

    private async Task<Guid> getSettingRowIdAsync()
    {
        // Prefer a row already staged in this context over the saved one.
        var key = Settings.ElectronicSignatureMode.Key;
        var staged = dbContext.Settings.Local.FirstOrDefault(s =>
            s.Key == key && s.AgentId == null && s.SubscriptionId == null);
        if (staged != null)
        {
            return staged.Id;
        }

        var saved = await settingRepository.SelectByKeyAsync(key);
        // Guid.Empty is returned when no row exists, and it then goes into the entity event as the
        // id.
        return saved?.Id ?? Guid.Empty;
    }
}
