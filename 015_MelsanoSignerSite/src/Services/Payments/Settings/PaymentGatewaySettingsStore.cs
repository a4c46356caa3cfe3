/*
 * Reads the global payment gateway setting rows from the database and converts them into typed
 * overrides. The key set is the enabled flag plus every field the descriptors define. LoadAsync
 * fetches only global rows for those keys, and Parse turns each raw value into text, a flag or an
 * unprotected secret according to the field's kind. Values that cannot be read are recorded in
 * InvalidKeys and logged, and are left empty so the server configuration applies to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SettingConstants = Melsano.Signer.Site.Classes.Constants.Settings;

namespace Melsano.Signer.Site.Services.Payments.Settings
{
    /// <summary>
    /// The payment gateway settings stored as global setting rows in the database.
    /// </summary>
    public class PaymentGatewaySettingsStore : IPaymentGatewaySettingsStore
    {
        /// <summary>
        /// The only key here that has no gateway field descriptor is the enabled flag.
        /// </summary>
        private static readonly string[] generalKeys = new[]
        {
            SettingConstants.PaymentGatewayEnabled.Key
        };

        private readonly AppDbContext dbContext;
        private readonly PaymentGatewaySecretProtector protector;
        private readonly PaymentGatewaySettingsDescriptors descriptors;
        private readonly ILogger<PaymentGatewaySettingsStore> logger;

        public PaymentGatewaySettingsStore(AppDbContext dbContext,
                                           PaymentGatewaySecretProtector protector,
                                           PaymentGatewaySettingsDescriptors descriptors,
                                           ILogger<PaymentGatewaySettingsStore> logger)
        {
            this.dbContext = dbContext;
            this.protector = protector;
            this.descriptors = descriptors;
            this.logger = logger;
        }

        /// <summary>
        /// Static, so it needs only the descriptors. The enabled key comes first, followed by the
        /// field keys in descriptor order.
        /// </summary>
        public static IReadOnlyList<string> KeysOf(PaymentGatewaySettingsDescriptors descriptors)
            => generalKeys.Concat(descriptors.Fields.Select(f => f.Key)).ToList();

        public IReadOnlyList<string> Keys => KeysOf(descriptors);

        public async Task<PaymentGatewaySettingsOverrides> LoadAsync(CancellationToken ct = default)
        {
            // A row with a null value counts as absent, so its key is treated as unset. Two global
            // rows with the same key make the dictionary build throw.
            var keys = Keys;

            // Global settings only.
            var values = await dbContext.Settings
                .Where(s => keys.Contains(s.Key)
                         && s.AgentId == null
                         && s.SubscriptionId == null
                         && s.Value != null)
                .ToDictionaryAsync(s => s.Key, s => s.Value, ct);

            return Parse(values);
        }

        /// <summary>
        /// Reads the raw database values into typed overrides.  A value that cannot be read is noted in
        /// InvalidKeys and left empty; one stored row that cannot be read never takes down the whole snapshot.
        /// </summary>
        public PaymentGatewaySettingsOverrides Parse(IReadOnlyDictionary<string, string> values)
        {
            // One list collects unreadable keys from the enabled flag and from every field.
            var invalidKeys = new List<string>();

            var result = new PaymentGatewaySettingsOverrides
            {
                Enabled = parseBool(values, SettingConstants.PaymentGatewayEnabled.Key, invalidKeys),
                InvalidKeys = invalidKeys
            };

            foreach (var field in descriptors.Fields)
            {
                // A key with no row is skipped and never set. A key whose row cannot be read is
                // still set, to null.
                if (!values.TryGetValue(field.Key, out var raw))
                {
                    continue;
                }

                result.Set(field.Key, parse(field, raw, invalidKeys));
            }

            return result;
        }

        /// <summary>
        /// Flags are normalised through bool: "true" and "TRUE" both become "True", while "yes"
        /// becomes null and is marked invalid. An unknown kind is not caught and throws out of
        /// Parse.
        /// </summary>
        private string parse(GatewaySettingField field, string raw, List<string> invalidKeys) => field.Kind switch
        {
            GatewaySettingKinds.Text => raw,
            GatewaySettingKinds.Flag => parseBool(field.Key, raw, invalidKeys)?.ToString(),
            GatewaySettingKinds.Secret => unprotect(field.Key, raw, invalidKeys),
            _ => throw new InvalidOperationException($"Unknown payment gateway setting kind {field.Kind}")
        };

        /// <summary>
        /// An absent key yields null without being marked invalid; a key that is present but
        /// unparseable yields null and is marked.
        /// </summary>
        private bool? parseBool(IReadOnlyDictionary<string, string> values, string key, List<string> invalidKeys)
        {
            if (!values.TryGetValue(key, out var raw))
            {
                return null;
            }

            return parseBool(key, raw, invalidKeys);
        }

        private bool? parseBool(string key, string value, List<string> invalidKeys)
        {
            // bool.TryParse accepts only true or false, ignoring case and surrounding whitespace,
            // so "1" and "yes" fail.
            if (bool.TryParse(value, out var result))
            {
                return result;
            }

            markInvalid(key, invalidKeys, null);

            return null;
        }

        private string unprotect(string key, string value, List<string> invalidKeys)
        {
            try
            {
                // Only decryption and format failures mark the key invalid. Any other exception
                // from the protector propagates.
                return protector.Unprotect(value);
            }
            catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException or FormatException)
            {
                markInvalid(key, invalidKeys, ex);

                return null;
            }
        }

        /// <summary>
        /// ex is null for unparseable flags, so those warnings have no exception attached.
        /// </summary>
        private void markInvalid(string key, List<string> invalidKeys, Exception ex)
        {
            invalidKeys.Add(key);
            logger.LogWarning(ex, "Could not read payment gateway setting {SettingKey}; falling back to server configuration", key);
        }
    }
}
