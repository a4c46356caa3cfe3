using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Configures which provider a channel uses, with Order setting the sequence of tries and IsEnabled
/// switching an entry on or off.
/// </summary>
public class NotificationProviderEntry
{
    /// <summary>
    /// Unique id identifying this entry.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// The channel this entry is for.
    /// </summary>
    [NotMapped]
    public NotificationChannel Channel { get; set; }
    /// <summary>
    /// The code for the channel this entry is for.
    /// </summary>
    [Required]
    [MaxLength(3)]
    public string ChannelCode
    {
        // Only ChannelCode is persisted; Channel is rebuilt from it on load.
        get => EnumEncoding.GetCode(Channel);
        set => Channel = EnumEncoding.GetValue<NotificationChannel>(value);
    }

    /// <summary>
    /// The name of the provider to be used in the channel, for example, <see cref="NotificationProvidersFactory.WELCOME_EMAIL"/>.
    /// </summary>
    [Required]
    [MaxLength(30)]
    public string ProviderName { get; set; }

    /// <summary>
    /// The order in which the providers will be tried to send the notifications.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// If this notification provider entry is enabled.
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Entries are deleted softly so their attempts keep pointing at them.
    /// </summary>
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Created in the admin pages (not from the configuration file).
    /// </summary>
    public bool IsCreatedFromUi { get; set; }

    /// <summary>
    /// Provider type of the catalog the entry's settings are for; null keeps the configured one.
    /// </summary>
    [MaxLength(50)]
    public string ProviderType { get; set; }

    /// <summary>
    /// The provider's non-secret settings made in the UI (JSON of key and value), and its secrets protected by the site's
    /// data protection; none for a provider configured in the settings file.
    /// </summary>
    public string SettingsJson { get; set; }

    public string ProtectedSecrets { get; set; }

    [NotMapped]
    public DateTimeOffset? UpdatedDate { get; set; }

    public DateTime? UpdatedDateUtc
    {
        get => UpdatedDate?.UtcDateTime;
        set => UpdatedDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
    }
}
