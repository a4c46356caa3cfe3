/*
 * Works out the billing terms of a subscription and turns them into models and DTOs. If HasOwnPlan
 * is set, the terms come from fields on the subscription itself. Otherwise they come from its
 * assigned billing plan, or from the default plan when none is assigned. Price tables and
 * notified-email lists are not stored on entities; entities hold storage ids that point at JSON
 * blobs in BlobStorage. The two private readers load those blobs and the two Update methods write
 * them. ValidatePriceTable reports errors through BusinessService, and UpdatePriceTableJsonAsync
 * does not call it, so callers run validation themselves before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;

namespace Melsano.Signer.Site.Business
{
    public class BillingService
    {
        private readonly SettingService settingService;
        private readonly BlobStorage blobStorage;
        private readonly AppDbContext dbContext;
        private readonly BusinessService business;
        private readonly WebhookService webhookService;
        private readonly ModelConverter mc;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly BillingPlanRepository billingPlanRepository;
        private readonly ExceptionBuilder exception;

        public BillingService(SettingService settingService, BlobStorage blobStorage, AppDbContext dbContext, BusinessService business, WebhookService webhookService, ModelConverter mc, SubscriptionRepository subscriptionRepository, BillingPlanRepository billingPlanRepository, ExceptionBuilder exception)
        {
            this.settingService = settingService;
            this.blobStorage = blobStorage;
            this.dbContext = dbContext;
            this.business = business;
            this.webhookService = webhookService;
            this.mc = mc;
            this.subscriptionRepository = subscriptionRepository;
            this.billingPlanRepository = billingPlanRepository;
            this.exception = exception;
        }

        public async Task<BillingRootSettingsModel> GetSettingsAsync()
        {
            var stg = await settingService.GetBillingSettingsAsync();

            return new BillingRootSettingsModel
            {
                Webhook = mc.ToModel(await webhookService.GetWebhookSettingsAsync(stg.WebhookSettingsStorageId, false)),
            };
        }
        /// <summary>
        /// Builds the organization billing view. Flags and the subscription's own notified emails
        /// are always filled. Then either CustomPlan (own plan) or BillingPlan is set, never both,
        /// and PendingBillingPlan is set only in the plan branch.
        /// </summary>
        public async Task<BillingOrganizationSettingsModel> GetOrganizationSettingsModelAsync(Subscription sub)
        {
            var model = new BillingOrganizationSettingsModel
            {
                NotifiedEmails = await getNotifiedEmailsAsync(sub.BillingNotifiedEmailsJsonStorageId),
                IsBillingDisabled = sub.IsBillingDisabled,
                IsBlocked=sub.IsBlocked
            };

            //load subscription active billing plan
            if (sub.HasOwnPlan)
            {
                // Own-plan terms are read straight from the subscription; BlockMode falls back to
                // the enum default when BillingBlockMode is null.
                model.CustomPlan = new CustomBillingPlanModel
                {
                    BillingLimit = sub.BillingLimit,
                    BlockMode = sub.BillingBlockMode.GetValueOrDefault(),
                    PriceTable = await getPriceTableAsync(sub.BillingPriceTableJsonStorageId)
                };
            }
            else
            {
                var plan = await GetSubscriptionActiveBillingPlanAsync(sub);

                // These are the plan's notified emails and they go inside the BillingPlan model,
                // separate from model.NotifiedEmails, which holds the subscription-level list.
                var notifiedEmails = await getNotifiedEmailsAsync(plan.NotifiedEmailsJsonStorageId);
                var priceTable = await getPriceTableAsync(plan.BillingPriceTableJsonStorageId);

                model.BillingPlan = mc.ToModel(plan, priceTable, notifiedEmails);

                if (sub.PendingBillingPlanId.HasValue)
                {
                    // Only the Id and Name of the pending plan are exposed, so its price table and
                    // emails are not loaded.
                    var p = await billingPlanRepository.SelectByIdAsync(sub.PendingBillingPlanId.Value, false);
                    model.PendingBillingPlan = new PendingBillingPlanModel() { Id = p.Id, Name = p.Name };
                }
            }

            return model;
        }

        /// <summary>
        /// Returns the effective block mode, limit and price table whichever source applies. Only
        /// the own-plan branch fills PriceTableJsonStorageId, which gives the caller the blob id to
        /// write back to. A caller that has already loaded the plan can pass it to skip the
        /// repository lookup; the plan argument is ignored when HasOwnPlan is true.
        /// </summary>
        public async Task<SubscriptionBillingSettingsDto> GetSubscriptionBillingSettingsAsync(Subscription sub, BillingPlan plan = null)
        {
            if (sub.HasOwnPlan)
            {
                return new SubscriptionBillingSettingsDto
                {
                    BlockMode = sub.BillingBlockMode.GetValueOrDefault(),
                    BillingLimit = sub.BillingLimit,
                    PriceTableJsonStorageId = sub.BillingPriceTableJsonStorageId,
                    PriceTable = await getPriceTableAsync(sub.BillingPriceTableJsonStorageId)
                };
            }
            else
            {
                // Uses the supplied plan if given, otherwise resolves the assigned or default
                // plan.
                plan = plan ?? await GetSubscriptionActiveBillingPlanAsync(sub);
                var priceTable = await getPriceTableAsync(plan.BillingPriceTableJsonStorageId);
                return new SubscriptionBillingSettingsDto
                {
                    BlockMode = plan.BlockMode,
                    BillingLimit = plan.BillingLimit,
                    PriceTable = priceTable
                };
            }
        }


        /// <summary>
        /// An assigned BillingPlanId wins; with no id the default plan is used, so subscriptions
        /// without an assignment share the default's terms.
        /// </summary>
        public async Task<BillingPlan> GetSubscriptionActiveBillingPlanAsync(Subscription sub)
        {
            BillingPlan plan = sub.BillingPlanId.HasValue ?  await billingPlanRepository.SelectByIdAsync(sub.BillingPlanId.Value, true) : await billingPlanRepository.GetDefaultPlanAsync();

            return plan;
        }
        /// <summary>
        /// Concatenates subscription-level emails first, then plan-level emails. Duplicates are
        /// kept, so an address present in both lists appears twice. The plan list is added whatever
        /// the value of HasOwnPlan.
        /// </summary>
        public async Task<List<string>> GetSubscriptionNotifiedEmailsAsync(Subscription sub)
        {
            var emails = new List<string>();

            emails.AddRange(await getNotifiedEmailsAsync(sub.BillingNotifiedEmailsJsonStorageId));
            var plan = await GetSubscriptionActiveBillingPlanAsync(sub);
            emails.AddRange(await getNotifiedEmailsAsync(plan.NotifiedEmailsJsonStorageId));

            return emails;
        }

        /// <summary>
        /// Writes the price table as UTF-8 JSON and returns the storage id the caller must keep on
        /// its entity. A null id gets a new GUID, so the first save creates the blob id. NoCharge
        /// entries are removed from the caller's own list before serializing. For example, with
        /// three entries of which one is NoCharge, only two are stored and the caller's list also
        /// ends up with two.
        /// </summary>
        public async Task<string> UpdatePriceTableJsonAsync(string storageId, List<TransactionPriceModel> priceTable)
        {

            if (storageId == null)
                storageId = Guid.NewGuid().ToString();

            //remove all unccessary junk data
            priceTable.RemoveAll(p => p.PricingType == TransactionPricingTypes.NoCharge);

            //save updated json
            var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(priceTable));
            await blobStorage.PutAsync(BlobStorageFolders.PriceTablesJson, storageId, json);
            return storageId;
        }

        /// <summary>
        /// Same id-or-new-GUID pattern as the price table. The list is stored exactly as given,
        /// without deduplication or format checks on the addresses.
        /// </summary>
        public async Task<string> UpdateNotifiedEmailsJsonAsync(string storageId, List<string> emails)
        {
            if (storageId == null)
                storageId = Guid.NewGuid().ToString();

            //save updated json
            var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(emails));
            await blobStorage.PutAsync(BlobStorageFolders.NotifiedEmailsJson, storageId, json);
            return storageId;
        }

        /// <summary>
        /// A null storage id means no table was ever saved and yields an empty list without
        /// touching blob storage.
        /// </summary>
        private async Task<List<TransactionPriceModel>> getPriceTableAsync(string priceTableStorageId)
        {
            if (priceTableStorageId != null)
            {
                var json = await blobStorage.GetAsync(BlobStorageFolders.PriceTablesJson, priceTableStorageId);
                return JsonConvert.DeserializeObject<List<TransactionPriceModel>>(Encoding.UTF8.GetString(json));
            }
            return new List<TransactionPriceModel>();
        }

        /// <summary>
        /// Mirrors getPriceTableAsync: a null id yields an empty list; otherwise the blob is read
        /// from the NotifiedEmailsJson folder and deserialized.
        /// </summary>
        private async Task<List<string>> getNotifiedEmailsAsync(string notifiedEmailsStorageId)
        {
            if (notifiedEmailsStorageId == null)
                return new List<string>();

            var json = await blobStorage.GetAsync(BlobStorageFolders.NotifiedEmailsJson, notifiedEmailsStorageId);
            return JsonConvert.DeserializeObject<List<string>>(Encoding.UTF8.GetString(json));
        }

        /// <summary>
        /// Checks every entry and records each problem as an indexed model error keyed by
        /// modelName, index and field. EnsureValidModel is reached only after all entries have been
        /// checked.
        /// </summary>
        public void ValidatePriceTable(string modelName, List<TransactionPriceModel> priceTable)
        {
            //check no dupes
            for (int i = 0; i < priceTable.Count; i++)
            {
                // FindIndex returns the first entry with this transaction type, so only later
                // repeats are flagged. For types [A, B, A], index 2 finds 0 and gets the error,
                // while index 0 finds itself and passes.
                if (priceTable.FindIndex(p => p.TransactionType == priceTable[i].TransactionType) != i)
                {
                    business.AddIndexedModelError(modelName, i, "TransactionType", "Each transaction type must have only one price, this type appears multiple times in the price table");
                }

                //check limits here, because most pricing types can have limits except the main no charge one
                if (priceTable[i].Limit < 0)
                {
                    // A null Limit passes, because a lifted comparison of null with 0 is false.
                    business.AddIndexedModelError(modelName, i, "Limit", "This value cannot be negative");
                }

                switch (priceTable[i].PricingType)
                {
                    // NoCharge carries no price data, so both Price and PriceRanges must be
                    // absent.
                    case TransactionPricingTypes.NoCharge:
                        if (priceTable[i].Price != null)
                        {
                            business.AddIndexedModelError(modelName, i, "Price", $"This field must be null on a pricing of type {TransactionPricingTypes.NoCharge}");
                        }
                        if (priceTable[i].PriceRanges != null)
                        {
                            business.AddIndexedModelError(modelName, i, "PriceRanges", $"This field must be null on a pricing of type {TransactionPricingTypes.NoCharge}");
                        }
                        break;
                    // FixedPrice needs a single non-negative Price and no ranges. A null Price
                    // triggers only the required error, because null < 0 evaluates to false.
                    case TransactionPricingTypes.FixedPrice:
                        if (priceTable[i].Price == null)
                        {
                            business.AddIndexedModelError(modelName, i, "Price", $"This field is required on a pricing of type {TransactionPricingTypes.FixedPrice}");
                        }
                        if (priceTable[i].Price < 0)
                        {
                            business.AddIndexedModelError(modelName, i, "Price", $"This value cannot be negative");
                        }
                        if (priceTable[i].PriceRanges != null)
                        {
                            business.AddIndexedModelError(modelName, i, "PriceRanges", $"This field must be null on a pricing of type {TransactionPricingTypes.FixedPrice}");
                        }
                        break;
                    // PerRangePrice takes its price from PriceRanges only, so a flat Price must be
                    // null.
                    case TransactionPricingTypes.PerRangePrice:
                        if (priceTable[i].Price != null)
                        {
                            business.AddIndexedModelError(modelName, i, "Price", $"This field must be null on a pricing of type {TransactionPricingTypes.PerRangePrice}");
                        }
                        if (priceTable[i].PriceRanges == null)
                        {
                            business.AddIndexedModelError(modelName, i, "PriceRanges", $"This field is required on a pricing of type {TransactionPricingTypes.PerRangePrice}");
                        }
                        else
                        {
                            // Requires at least one open-ended range, meaning one with a null
                            // Limit; the loop below flags any extra ones, so together exactly one
                            // range may be unbounded. With limits [10, null, null], this check
                            // passes and range index 2 is flagged below.
                            bool hasOnlyTopRange = priceTable[i].PriceRanges.Any(pr => pr.Limit == null);

                            if (!hasOnlyTopRange)
                            {
                                business.AddIndexedModelError(modelName, i, "PriceRanges", "One price range must have no limit specified");
                            }

                            for (int j = 0; j < priceTable[i].PriceRanges.Count; j++)
                            {
                                if (priceTable[i].PriceRanges[j].Price < 0)
                                {
                                    // Range errors use a nested key, modelName[i].PriceRanges,
                                    // with the range index j, so they attach to the specific
                                    // range.
                                    business.AddIndexedModelError($"{modelName}[{i}].{"PriceRanges"}", j, "Price", "This value cannot be negative");
                                }
                                if (priceTable[i].PriceRanges[j].Limit is null)
                                {
                                    // As with duplicate transaction types, the first null-limit
                                    // range is accepted and each later one is flagged.
                                    if (priceTable[i].PriceRanges.FindIndex(pr => pr.Limit == null) != j)
                                    {
                                        business.AddIndexedModelError($"{modelName}[{i}].{"PriceRanges"}", j, "Limit", "Only one price range per transaction must be null");
                                    }
                                }
                            }
                        }
                        break;
                    // Any PricingType value outside the three handled cases is rejected.
                    default:
                        business.AddIndexedModelError(modelName, i, "PricingType", $"Unsupported type: {priceTable[i].PricingType}");
                        break;
                }
            }

            business.EnsureValidModel();
        }

        /// <summary>
        /// Returns the default plan built with the two-argument converter overload, so notified
        /// emails are not loaded. Returns null when no default plan exists.
        /// </summary>
        public async Task<BillingPlanModel> GetBillingPlanAsync()
        {
            var plan = await billingPlanRepository.GetDefaultPlanAsync();
            if (plan is null)
                return null; // isso nunca deveria acontecer, mas né

            var priceTable = await getPriceTableAsync(plan.BillingPriceTableJsonStorageId);

            return mc.ToModel(plan, priceTable);
        }
        /// <summary>
        /// Loads a specific plan by id, together with both its price table and its notified emails.
        /// </summary>
        public async Task<BillingPlanModel> GetBillingPlanAsync(Guid id)
        {
            var billingPlan = await billingPlanRepository.SelectByIdAsync(id, false);

            var notifiedEmails = await getNotifiedEmailsAsync(billingPlan.NotifiedEmailsJsonStorageId);
            var priceTable = await getPriceTableAsync(billingPlan.BillingPriceTableJsonStorageId);

            return mc.ToModel(billingPlan, priceTable, notifiedEmails);
        }

        /// <summary>
        /// Reads one price-table blob per available plan, in the order the repository returns them.
        /// The subscription's current BillingPlanId is passed to the converter along with each
        /// plan.
        /// </summary>
        public async Task<List<BillingPlanDisplayModel>> ListAvailableBillingPlansForSubscriptionAsync(Subscription sub)
        {
            var plans = await billingPlanRepository.ListAvailableForSubscriptionAsync(sub);

            var models = new List<BillingPlanDisplayModel>();

            foreach (var bp in plans)
            {
                var priceTable = await getPriceTableAsync(bp.BillingPriceTableJsonStorageId);
                models.Add(mc.ToModel(bp, sub.BillingPlanId, priceTable));
            }

            return models;
        }
    }
}
