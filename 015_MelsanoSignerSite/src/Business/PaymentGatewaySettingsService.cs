/*
 * Reads the payment gateway settings and changes them, storing them as key/value Setting rows.
 * Update and restore-defaults both load the stored overrides, build the desired overrides and pass
 * both to applyAsync. applyAsync validates changed credentials, which also writes resolved account
 * keys into the desired overrides. It refuses an account switch while invoices are still open,
 * then in one transaction binds account-less customers to the old account, saves the values and
 * adds an entity event. After the commit it refreshes the provider and records an operation entry.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Business.Repositories;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.Payments;
using Melsano.Signer.Site.Services.Payments.Settings;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Business;

public class PaymentGatewaySettingsService
{
    private readonly AppDbContext dbContext;
    private readonly SettingRepository settingRepository;
    private readonly GatewayInvoiceRepository gatewayInvoiceRepository;
    private readonly GatewayCustomerRepository gatewayCustomerRepository;
    private readonly IPaymentGatewaySettingsProvider provider;
    private readonly IPaymentGatewaySettingsStore store;
    private readonly PaymentGatewaySecretProtector protector;
    private readonly PaymentGatewaySettingsDescriptors descriptors;
    private readonly IEnumerable<IPaymentGatewayCredentialValidator> validators;
    private readonly IPaymentGatewayOperationRecorder operationRecorder;
    private readonly BusinessService businessService;
    private readonly ExceptionBuilder exception;

    public PaymentGatewaySettingsService(AppDbContext dbContext, SettingRepository settingRepository,
        GatewayInvoiceRepository gatewayInvoiceRepository, GatewayCustomerRepository gatewayCustomerRepository,
        IPaymentGatewaySettingsProvider provider, IPaymentGatewaySettingsStore store,
        PaymentGatewaySecretProtector protector, PaymentGatewaySettingsDescriptors descriptors,
        IEnumerable<IPaymentGatewayCredentialValidator> validators, IPaymentGatewayOperationRecorder operationRecorder,
        BusinessService businessService, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.settingRepository = settingRepository;
        this.gatewayInvoiceRepository = gatewayInvoiceRepository;
        this.gatewayCustomerRepository = gatewayCustomerRepository;
        this.provider = provider;
        this.store = store;
        this.protector = protector;
        this.descriptors = descriptors;
        this.validators = validators;
        this.operationRecorder = operationRecorder;
        this.businessService = businessService;
        this.exception = exception;
    }

    /// <summary>
    /// Composed from the provider's current state rather than the store, so saved changes appear
    /// here only after applyAsync has called RefreshAsync.
    /// </summary>
    public PaymentGatewaySettingsModel Get()
    {
        return PaymentGatewaySettingsApiAdapter.ToModel(provider.Get());
    }

    public async Task UpdateAsync(PaymentGatewaySettingsUpdateRequest request, CancellationToken ct = default)
    {
        var stored = await store.LoadAsync(ct);
        // Apply merges the request onto the stored overrides with the help of the descriptors; all
        // checks and saving happen in applyAsync.
        await applyAsync(stored, PaymentGatewaySettingsApiAdapter.Apply(stored, request, descriptors), ct);
    }

    public async Task RestoreDefaultAsync(CancellationToken ct = default)
    {
        var stored = await store.LoadAsync(ct);
        await applyAsync(stored, PaymentGatewaySettingsChanges.RestoreDefaults(stored, descriptors), ct);
    }

    private async Task applyAsync(PaymentGatewaySettingsOverrides stored, PaymentGatewaySettingsOverrides desired,
        CancellationToken ct)
    {
        // Composed from what is stored, not from the provider's cache, so the comparison is
        // against the saved data.
        var before = provider.Compose(stored);

        // Must run before after is composed: it writes validated account keys into desired, and
        // Compose then picks them up.
        await validateChangedCredentialsAsync(before, desired, ct);

        var after = provider.Compose(desired);
        var changes = PaymentGatewaySettingsChanges.Describe(stored, desired, descriptors);
        // With no described change nothing is saved, logged or refreshed, although credential
        // validation above has already run and may have thrown.
        if (!changes.Any())
        {
            return;
        }

        var oldGateway = before.General.Gateway;
        var newGateway = after.General.Gateway;
        var oldAccountKey = await resolveAccountKeyAsync(before, oldGateway, ct);
        var newAccountKey = await resolveAccountKeyAsync(after, newGateway, ct);
        // True only when the gateway is unchanged, the old account key could not be resolved and
        // the new one could, e.g. old null, new "acct_1".
        var unresolvedOldAccount = oldGateway == newGateway && oldAccountKey == null && newAccountKey != null;

        // For example, the same gateway with keys "a" then "b" counts as a change. The same
        // gateway with null then null does not. An unresolved old key counts only when existing
        // records are not owned by the new credentials.
        var accountChanges = oldGateway != newGateway ||
                             (oldAccountKey != null && oldAccountKey != newAccountKey) ||
                             (unresolvedOldAccount &&
                              !await sameAccountAsUnresolvedOldAsync(after, newGateway, newAccountKey, ct));

        if (accountChanges)
        {
            // Invoices that are still open belong to the account they were issued on.
            var pending = (unresolvedOldAccount
                              ? await gatewayInvoiceRepository.CountNonFinalOutsideAccountAsync(oldGateway,
                                  newAccountKey)
                              : await gatewayInvoiceRepository.CountNonFinalForAccountAsync(oldGateway,
                                  oldAccountKey));
            if (pending > 0)
            {
                // The count is returned to the caller so the merchant can see how many invoices
                // block the switch.
                throw exception.Api(ErrorCodes.GatewayAccountChangeWithPendingInvoices, new { pending });
            }
        }

        // The customer rebinding, the setting rows and the event commit together or not at all.
        await using (var transaction = await dbContext.Database.BeginTransactionAsync(ct))
        {
            // With no known old key, the old gateway's code is written as the account key of those
            // customers.
            var oldCustomersAccountKey = unresolvedOldAccount ? EnumEncoding.GetCode(oldGateway) : oldAccountKey;
            if (accountChanges && oldCustomersAccountKey != null)
            {
                // ExecuteUpdateAsync runs at once against the database inside the transaction; it
                // does not wait for SaveChangesAsync and does not touch tracked entities.
                var oldGatewayCode = EnumEncoding.GetCode(oldGateway);
                // Customers without an account are bound to the previous account.
                await dbContext.GatewayCustomers
                    .Where(c => c.PaymentGatewayCode == oldGatewayCode && c.GatewayAccountKey == null)
                    .ExecuteUpdateAsync(s => s.SetProperty(c => c.GatewayAccountKey, oldCustomersAccountKey), ct);
            }

            // Only stages added or modified Setting entities; they are written by SaveChangesAsync
            // below.
            await persistAsync(desired);

            businessService.AddEntityEvent(EventTypes.GatewaySettingsChanged, EntityTypes.Setting,
                SubscriptionSpecifier.Root.Specifier, SubscriptionSpecifier.Root,
                JsonConvert.SerializeObject(changes));

            // Both the setting rows and the event added above are written here, before the commit.
            await dbContext.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
        }

        // Uses CancellationToken.None so that a cancelled request cannot skip the refresh once the
        // data is committed.
        await provider.RefreshAsync(CancellationToken.None);

        // Each change becomes "Field: from -> to", with "-" for null; a field set from null to "x"
        // gives "Field: - -> x".
        var entry = PaymentGatewayOperationEntry.Info(PaymentGatewayOperationTypes.SettingsChange, newGateway,
            string.Join("; ",
                changes.Select(c => $"{c.Field}: {(c.From ?? "-")} -> {(c.To ?? "-")}")));
        // Tagged with the new account key, which may be null.
        entry.GatewayAccountKey = newAccountKey;
        await operationRecorder.RecordAsync(entry, CancellationToken.None);
    }

    private async Task validateChangedCredentialsAsync(PaymentGatewaySettings before,
        PaymentGatewaySettingsOverrides desired, CancellationToken ct)
    {
        var after = provider.Compose(desired);
        var active = descriptorFor(after.General.Gateway);
        // An enabled gateway needs a non-empty active key in its config; descriptorFor throws for
        // a gateway without a descriptor.
        if (after.General.Enabled && string.IsNullOrEmpty(active.GetActiveKey(after.GetConfig(active.Gateway))))
        {
            throw exception.Api(ErrorCodes.ActiveGatewayWithoutCredentials, new { gateway = after.General.Gateway });
        }

        // Every known gateway is checked, not only the active one, so stored account keys stay
        // consistent for all of them.
        foreach (var descriptor in descriptors.All)
        {
            var gateway = descriptor.Gateway;
            var credentials = after.GetCredentials(gateway);
            var changed = !sameCredentials(before.GetCredentials(gateway), credentials);
            var becameActive = after.General.Gateway == gateway && before.General.Gateway != gateway;

            // Without an API key the stored account key is cleared and no validator is called.
            if (string.IsNullOrEmpty(credentials.ApiKey))
            {
                setStoredAccountKey(desired, descriptor, null);
                continue;
            }

            // Unchanged credentials on a gateway that was already active keep their stored account
            // key and make no validator call.
            if (!changed && !becameActive)
            {
                continue;
            }

            // validateAsync throws on invalid credentials, so only a passing result reaches
            // setStoredAccountKey.
            var validation = await validateAsync(gateway, credentials, ct);
            setStoredAccountKey(desired, descriptor, validation.AccountKey);
        }
    }

    /// <summary>
    /// Only these three members decide whether credentials changed.
    /// </summary>
    private static bool sameCredentials(GatewayCredentials a, GatewayCredentials b)
    {
        return a.ApiKey == b.ApiKey && a.TestMode == b.TestMode && a.AccountId == b.AccountId;
    }

    private static void setStoredAccountKey(PaymentGatewaySettingsOverrides desired,
        IPaymentGatewaySettingsDescriptor descriptor, string accountKey)
    {
        // Descriptors without a stored account key field keep no key, so nothing is set for them.
        if (descriptor.StoredAccountKeyField != null)
        {
            desired.Set(descriptor.StoredAccountKeyField.Key, accountKey);
        }
    }

    private IPaymentGatewaySettingsDescriptor descriptorFor(PaymentGatewayTypes gateway)
    {
        if (!descriptors.TryGet(gateway, out var descriptor))
        {
            throw exception.Api(ErrorCodes.PaymentUnknownGateway, new { gateway });
        }
        return descriptor;
    }

    private IPaymentGatewayCredentialValidator validatorFor(PaymentGatewayTypes gateway)
    {
        // The first validator registered for the gateway is used; a missing one raises the same
        // unknown-gateway error as descriptorFor.
        return validators.FirstOrDefault(v => v.Gateway == gateway)
            ?? throw exception.Api(ErrorCodes.PaymentUnknownGateway, new { gateway });
    }

    private async Task<CredentialValidationResult> validateAsync(PaymentGatewayTypes gateway,
        GatewayCredentials credentials, CancellationToken ct)
    {
        var result = await validatorFor(gateway).ValidateAsync(credentials, ct);
        if (result.IsValid == false)
        {
            // The validator's own error code is preferred; the generic not-validated code is used
            // only when it gives none.
            throw exception.Api(result.ErrorCode ?? ErrorCodes.PaymentCredentialNotValidated,
                new { accountId = credentials.AccountId, httpStatus = result.HttpStatus });
        }

        return result;
    }

    private Task<string> resolveAccountKeyAsync(PaymentGatewaySettings settings, PaymentGatewayTypes gateway,
        CancellationToken ct)
    {
        // The descriptor decides how the key is found, given the config, the stored values and the
        // gateway's validator.
        return descriptorFor(gateway).ResolveAccountKeyAsync(settings.GetConfig(gateway), settings.StoredValues,
            validatorFor(gateway), ct);
    }

    /// <summary>
    /// Returns true when no open invoice outside the new account and no customer without an account exists;
    /// otherwise asks the validator whether the new credentials own the record found.
    /// </summary>
    private async Task<bool> sameAccountAsUnresolvedOldAsync(PaymentGatewaySettings after, PaymentGatewayTypes gateway,
        string newAccountKey, CancellationToken ct)
    {
        // The customer query runs only when no invoice is found, so OwnsAsync gets at most one of
        // the two keys and null for the other.
        var invoice = await gatewayInvoiceRepository.SelectAnyNonFinalOutsideAccountAsync(gateway, newAccountKey);
        var customer = invoice == null
            ? await gatewayCustomerRepository.SelectAnyWithoutAccountAsync(gateway)
            : null;
        if (invoice == null && customer == null)
        {
            return true;
        }

        // A null answer from OwnsAsync is treated as a different account.
        return await validatorFor(gateway).OwnsAsync(after.GetCredentials(gateway), invoice?.GatewayInvoiceKey,
            customer?.GatewayCustomerKey, ct) == true;
    }

    /// <summary>Encrypts secret fields and clears what the merchant removed.</summary>
    private async Task persistAsync(PaymentGatewaySettingsOverrides desired)
    {
        // A null Enabled value passes null on, which clears an existing row and creates none.
        await setAsync(Settings.PaymentGatewayEnabled.Key, desired.Enabled?.ToString());
        foreach (var field in descriptors.Fields)
        {
            var value = desired.Get(field.Key);
            // Secret fields are encrypted before saving; other fields are saved as given.
            await setAsync(field.Key, field.Kind == GatewaySettingKinds.Secret ? protect(value) : value);
        }
    }

    private string protect(string plain)
    {
        // Null stays null, so a removed secret clears its row instead of being encrypted.
        return plain == null ? null : protector.Protect(plain);
    }

    private async Task setAsync(string key, string value)
    {
        // An existing row is overwritten, even with null; a new row is added only for a non-null
        // value, so clearing a missing key stores nothing.
        var setting = await settingRepository.SelectByKeyAsync(key);
        if (setting == null)
        {
            if (value != null)
            {
                dbContext.Settings.Add(new Setting { Id = Guid.NewGuid(), Key = key, Value = value });
            }
        }
        else
        {
            setting.Value = value;
        }
    }
}
