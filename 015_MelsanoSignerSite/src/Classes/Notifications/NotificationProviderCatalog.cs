/*
 * Describes, as static read-only data, the email and SMS provider types that can be managed, along
 * with each type's ordered fields and the :Type aliases that match a configured entry, and offers
 * lookups over that data. Lookups filter Types by channel; FindByConfiguredType and
 * GetEffectiveConfiguredType share one inference rule for an empty :Type, then match aliases
 * case-insensitively. IsValidProviderName checks a new name against a pattern, a reserved-word set
 * and every field key of the channel. Flatten turns a provider's settings and secrets into
 * colon-separated configuration keys under the prefix that GetProviderPrefix builds.
 * OptionsCacheClearers drops cached options instances, so the next read picks up changed
 * configuration.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Melsano.Commons.EmailSender;
using Melsano.Commons.EmailSender.AwsSes;
using Melsano.Commons.EmailSender.MailKit;
using Melsano.Commons.EmailSender.SendGrid;
using Melsano.Commons.SmsSender;
using Melsano.Commons.SmsSender.Pontaltech;
using Melsano.Commons.SmsSender.SmsEmpresa;
using Melsano.Commons.SmsSender.Simulator;
using Melsano.Commons.SmsSender.Twilio;
using Melsano.Commons.SmsSender.Zenvia;
using Melsano.Signer.Api.Notifications.Providers;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Classes.Notifications;

/// <summary>
/// Server-curated whitelist of the notification provider types the managed CRUD supports. Each
/// type carries the ordered fields its options read, flagging required, numeric, masked-secret
/// and boolean fields — everything else is an optional textbox — plus the :Type aliases that
/// define when this provider owns a configured entry. Adding a provider is a server code change;
/// reserved service properties (Default, DefaultService, EnableSensitiveDataLogging and the like)
/// cannot be used as provider names.
/// </summary>
public static partial class NotificationProviderCatalog
{
    /// <summary>
    /// Root configuration section for email providers; GetSection maps the Email channel here, and
    /// the Default provider's keys sit directly under it.
    /// </summary>
    public const string EmailSection = "Email";
    public const string SmsSection = "SMS";
    /// <summary>
    /// Key under each provider prefix that holds its type. It is also a reserved name: a provider
    /// called Type would get the prefix Email:Type, which clashes with the Default provider's type
    /// key.
    /// </summary>
    public const string TypeKey = "Type";
    /// <summary>
    /// Used both as the catalog name of the first email type and as the type inferred for an email
    /// entry with an empty :Type.
    /// </summary>
    private const string SmtpType = "Smtp";

    /// <summary>
    /// Must stay above Types. Static initializers run in textual order, so if this moved below, the
    /// spread inside Types would read a null array and the type initializer would throw.
    /// </summary>
    private static readonly NotificationProviderCatalogField[] emailCommonFields =
    [
        new NotificationProviderCatalogField("SenderName"),
        new NotificationProviderCatalogField("ReplyToAddress")
    ];

    private static readonly NotificationProviderCatalogField[] smsCommonFields =
    [
        new NotificationProviderCatalogField("EnabledPrefixes")
    ];

    /// <summary>
    /// Each type's fields appear in the order listed, with the shared common fields spread in last.
    /// Find and FindByConfiguredType take the first match in this order.
    /// </summary>
    public static IReadOnlyList<NotificationProviderCatalogType> Types { get; } =
        new ReadOnlyCollection<NotificationProviderCatalogType>(
        [
            new NotificationProviderCatalogType(
                NotificationChannel.Email,
                SmtpType,
                new ReadOnlyCollection<NotificationProviderCatalogField>(
                [
                    new NotificationProviderCatalogField("ServerHost", NotificationProviderFieldKind.Text, required: true),
                    new NotificationProviderCatalogField("ServerPort", NotificationProviderFieldKind.Number, defaultValue: "587"),
                    new NotificationProviderCatalogField("EnableSsl", NotificationProviderFieldKind.Boolean),
                    new NotificationProviderCatalogField("SenderAddress", NotificationProviderFieldKind.Text, required: true),
                    new NotificationProviderCatalogField("Username"),
                    new NotificationProviderCatalogField("Password", NotificationProviderFieldKind.Secret),
                    .. emailCommonFields
                ]),
                new ReadOnlyCollection<string>([SmtpType, "MailKit", "Legacy"])),
            new NotificationProviderCatalogType(
                NotificationChannel.Email,
                "SendGrid",
                new ReadOnlyCollection<NotificationProviderCatalogField>(
                [
                    new NotificationProviderCatalogField("Endpoint", defaultValue: "https://api.sendgrid.com/v3/"),
                    new NotificationProviderCatalogField("ApiKey", NotificationProviderFieldKind.Secret, required: true),
                    new NotificationProviderCatalogField("SenderAddress", required: true),
                    .. emailCommonFields
                ]),
                new ReadOnlyCollection<string>(["SendGrid"])),
            new NotificationProviderCatalogType(
                NotificationChannel.Email,
                "AwsSes",
                new ReadOnlyCollection<NotificationProviderCatalogField>(
                [
                    new NotificationProviderCatalogField("Region", required: true),
                    new NotificationProviderCatalogField("AccessKey", NotificationProviderFieldKind.Secret, required: true),
                    new NotificationProviderCatalogField("SecretKey", NotificationProviderFieldKind.Secret, required: true),
                    new NotificationProviderCatalogField("SenderAddress", required: true),
                    .. emailCommonFields
                ]),
                new ReadOnlyCollection<string>(["AwsSes"])),
            new NotificationProviderCatalogType(
                NotificationChannel.Sms,
                "SmsEmpresa",
                new ReadOnlyCollection<NotificationProviderCatalogField>(
                [
                    new NotificationProviderCatalogField("Endpoint", defaultValue: "https://api.smsempresa.com.br/"),
                    new NotificationProviderCatalogField("ChaveKey", NotificationProviderFieldKind.Secret, required: true),
                    .. smsCommonFields
                ]),
                new ReadOnlyCollection<string>(["SmsEmpresa"])),
            new NotificationProviderCatalogType(
                NotificationChannel.Sms,
                "Zenvia",
                new ReadOnlyCollection<NotificationProviderCatalogField>(
                [
                    new NotificationProviderCatalogField("Account", required: true),
                    new NotificationProviderCatalogField("Password", NotificationProviderFieldKind.Secret, required: true),
                    new NotificationProviderCatalogField("Endpoint", defaultValue: "https://api-rest.zenvia.com/"),
                    .. smsCommonFields
                ]),
                new ReadOnlyCollection<string>(["Zenvia"])),
            new NotificationProviderCatalogType(
                NotificationChannel.Sms,
                "Twilio",
                new ReadOnlyCollection<NotificationProviderCatalogField>(
                [
                    new NotificationProviderCatalogField("MessageFrom"),
                    new NotificationProviderCatalogField("MessagingServiceSid"),
                    new NotificationProviderCatalogField("AccountSid", required: true),
                    new NotificationProviderCatalogField("AuthToken", NotificationProviderFieldKind.Secret, required: true),
                    .. smsCommonFields
                ]),
                new ReadOnlyCollection<string>(["Twilio"])),
            new NotificationProviderCatalogType(
                NotificationChannel.Sms,
                "Pontaltech",
                new ReadOnlyCollection<NotificationProviderCatalogField>(
                [
                    new NotificationProviderCatalogField("User", required: true),
                    new NotificationProviderCatalogField("Password", NotificationProviderFieldKind.Secret, required: true),
                    new NotificationProviderCatalogField("Endpoint", defaultValue: "sms-api-pointer.pontaltech.com.br"),
                    .. smsCommonFields
                ]),
                new ReadOnlyCollection<string>(["Pontaltech"])),
            new NotificationProviderCatalogType(
                NotificationChannel.Sms,
                "Simulator",
                new ReadOnlyCollection<NotificationProviderCatalogField>(smsCommonFields.ToArray()),
                new ReadOnlyCollection<string>(["Simulator"]))
        ]);

    /// <summary>
    /// Each entry drops the cached instances of one options type, so the next options read is
    /// rebuilt from current configuration.
    /// </summary>
    public static IReadOnlyList<Action<IServiceProvider>> OptionsCacheClearers { get; } =
        new ReadOnlyCollection<Action<IServiceProvider>>(
        [
            services => clear<EmailSenderServicesOptions>(services),
            services => clear<EmailSenderOptions>(services),
            // Legacy and SendGridLite: providers of another version of the e-mail library (the suite's has MailKit,
            // SendGrid and AwsSes), whose options caches are never registered here.
            services => clear<MailKitEmailSenderOptions>(services),
            services => clear<SendGridEmailSenderOptions>(services),
            services => clear<AwsSesEmailSenderOptions>(services),
            services => clear<SmsSenderServicesOptions>(services),
            services => clear<SmsSenderOptions>(services),
            services => clear<SmsEmpresaOptions>(services),
            services => clear<ZenviaOptions>(services),
            services => clear<TwilioOptions>(services),
            services => clear<PontaltechOptions>(services),
            services => clear<SimulatorOptions>(services)
        ]);

    /// <summary>
    /// GetService returns null when no cache is registered for TOptions, and the null-conditional
    /// then skips Clear. Clear empties every named instance in that cache.
    /// </summary>
    private static void clear<TOptions>(IServiceProvider services) where TOptions : class =>
        services.GetService<IOptionsMonitorCache<TOptions>>()?.Clear();

    /// <summary>
    /// Compared ignoring case, so "default" and "DEFAULT" are rejected as well.
    /// </summary>
    private static readonly HashSet<string> reservedNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Default", TypeKey, "FallbackType", "Disabled", "Enabled",
        "DefaultService",
        "DefaultMessageService",
        "DefaultTokenService",
        "DefaultGlobalService",
        "EnableSensitiveDataLogging",
        "EnableAttachmentContentLogging",
        "EnableUnsubscribe",
        "EnableTracking",
        "EnableSendingRemindersViaLinkSharingOption",
        "MinimumWaitTimeBetweenRemindersInSeconds"
    };

    /// <summary>
    /// A name must start with a letter, followed by up to 29 letters, digits, underscores or
    /// hyphens, for 1 to 30 characters in total. Because a colon is not allowed, a name cannot add
    /// a nested configuration level. For example, "Backup-2" matches but "2Backup" does not.
    /// </summary>
    [GeneratedRegex("^[A-Za-z][A-Za-z0-9_-]{0,29}$")]
    private static partial Regex providerNameRegex();

    /// <summary>
    /// Any channel value other than Email or Sms throws NotSupportedException.
    /// </summary>
    public static string GetSection(NotificationChannel channel) => channel switch
    {
        NotificationChannel.Email => EmailSection,
        NotificationChannel.Sms => SmsSection,
        _ => throw new NotSupportedException($"Unsupported notification channel {channel}")
    };

    /// <summary>
    /// The comparison is ordinal and case-sensitive. For example, on the email channel "Default"
    /// gives "Email" and "Backup" gives "Email:Backup".
    /// </summary>
    public static string GetProviderPrefix(NotificationChannel channel, string providerName) =>
        providerName == "Default" ? GetSection(channel) : $"{GetSection(channel)}:{providerName}";

    public static IEnumerable<NotificationProviderCatalogType> GetTypes(NotificationChannel channel)
        => Types.Where(t => t.Channel == channel);

    /// <summary>
    /// Matches only a type's catalog name, not its aliases. Find(Email, "MailKit") returns null,
    /// while FindByConfiguredType resolves the same string to the Smtp type. A null or empty type
    /// also returns null.
    /// </summary>
    public static NotificationProviderCatalogType? Find(NotificationChannel channel, string type)
        => string.IsNullOrEmpty(type)
            ? null
            : GetTypes(channel).FirstOrDefault(t => string.Equals(t.Type, type, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The type the provider described by a (possibly empty) configured :Type string names.
    /// An empty :Type is inferred: on the email channel it is SMTP, on the SMS channel it is
    /// the provider's own name.
    /// </summary>
    public static NotificationProviderCatalogType? FindByConfiguredType(NotificationChannel channel, string providerName, string? configuredType)
    {
        // For example, an email provider "Backup" with no :Type becomes Smtp. An SMS provider
        // named "Twilio" with no :Type becomes Twilio. An SMS provider "Backup" with no :Type
        // becomes "Backup", which matches no alias, so the method returns null.
        string effectiveType = string.IsNullOrEmpty(configuredType)
            ? getInferredType(channel, providerName)
            : configuredType;
        // Aliases are compared ignoring case, so a configured "legacy" resolves to the Smtp type.
        return GetTypes(channel).FirstOrDefault(t => t.ConfiguredTypeAliases.Contains(effectiveType, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>The :Type the provider resolves to, empty tokens inferred the same way as FindByConfiguredType.</summary>
    public static string GetEffectiveConfiguredType(NotificationChannel channel, string providerName, string? configuredType) =>
        string.IsNullOrEmpty(configuredType) ? getInferredType(channel, providerName) : configuredType;

    /// <summary>
    /// Shared by FindByConfiguredType and GetEffectiveConfiguredType so that both infer an empty
    /// :Type the same way.
    /// </summary>
    private static string getInferredType(NotificationChannel channel, string providerName)
        => channel == NotificationChannel.Email ? SmtpType : providerName;

    /// <summary>
    /// Keys that several types of a channel share come out once, compared ignoring case. On the SMS
    /// channel, for example, Password is listed by two types but is returned once.
    /// </summary>
    public static IEnumerable<string> GetSecretFieldKeys(NotificationChannel channel)
        => GetTypes(channel).SelectMany(t => t.SecretFields).Select(f => f.Key).Distinct(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The channel affects only the field-key check at the end. The pattern and reserved-name
    /// checks are the same for both channels.
    /// </summary>
    public static bool IsValidProviderName(NotificationChannel channel, string? providerName)
    {
        // Testing for null or empty first keeps a null name away from IsMatch, which throws on
        // null input.
        if (string.IsNullOrEmpty(providerName)
            || !providerNameRegex().IsMatch(providerName)
            || reservedNames.Contains(providerName))
        {
            return false;
        }

        // A field key cannot serve as a provider name: within a provider section, `Key__Field`
        // rows would take that field key's configured-fields slot and mask it from the card.
        return !GetTypes(channel).SelectMany(t => t.Fields)
            .Any(f => string.Equals(f.Key, providerName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Flattens a managed provider entry into configuration keys under the provider's prefix.
    /// Empty settings are written as null; empty secrets are left out.
    /// </summary>
    public static Dictionary<string, string?> Flatten(
        NotificationChannel channel,
        string providerName,
        string configuredType,
        IReadOnlyDictionary<string, string?> settings,
        IReadOnlyDictionary<string, string> secrets)
    {
        // For the Default provider the prefix is the bare section, so its keys are written as
        // "Email:ServerHost" rather than under a provider name.
        string prefix = GetProviderPrefix(channel, providerName);
        // The :Type entry is always written, with configuredType as given, even when it is empty.
        // The dictionary ignores case, so keys that differ only in case collapse into one entry,
        // and the later write wins.
        var result = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase)
        {
            [$"{prefix}:{TypeKey}"] = configuredType
        };
        // A null settings dictionary is treated as empty.
        foreach (var (key, value) in settings ?? new Dictionary<string, string?>())
        {
            // An empty setting is kept as a key with a null value rather than left out, so the
            // result still lists that key.
            result[$"{prefix}:{key}"] = string.IsNullOrEmpty(value) ? null : value;
        }

        // Secrets are written after settings, so a secret overrides a setting with the same key.
        // For example, settings {Password: ""} with secrets {Password: "x"} yields Password = "x".
        foreach (var (key, value) in secrets ?? new Dictionary<string, string>())
        {
            // An empty secret adds no entry. Any null written for the same key from settings is
            // left in place.
            if (!string.IsNullOrEmpty(value))
            {
                result[$"{prefix}:{key}"] = value;
            }
        }

        // For example, Flatten(Email, "Backup", "Smtp", {ServerHost: "host1", Username: ""}, {})
        // returns Email:Backup:Type = "Smtp", Email:Backup:ServerHost = "host1" and
        // Email:Backup:Username = null.
        return result;
    }
}
