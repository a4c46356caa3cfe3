/*
 * Records billable usage events against a subscription's monthly invoice. Each public method picks
 * a transaction type and, where relevant, the acting entity and its id, then funnels into the
 * private subscription-based createAsync. That method returns early when billing is globally off
 * or disabled for the subscription, and throws for blocked subscriptions. Otherwise it resolves
 * the invoice for the current local month, builds one Transaction per document id, passes them to
 * the invoice service and adds them to the shared context. createAsync itself never calls
 * SaveChanges.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business
{
    public class TransactionService
    {
        private readonly AppDbContext dbContext;
        private readonly InvoiceService invoiceService;
        private readonly ExceptionBuilder exception;
        private readonly IOptions<BillingConfig> billingConfig;
        private readonly ITimeService timeService;
        private readonly SubscriptionService subscriptionService;
        private readonly IOptions<GeneralConfig> generalConfig;

        public TransactionService(AppDbContext dbContext, InvoiceService invoiceService, ExceptionBuilder exception, IOptions<BillingConfig> billingConfig, ITimeService timeService, SubscriptionService subscriptionService, IOptions<GeneralConfig> generalConfig)
        {
            this.dbContext = dbContext;
            this.invoiceService = invoiceService;
            this.exception = exception;
            this.billingConfig = billingConfig;
            this.timeService = timeService;
            this.subscriptionService = subscriptionService;
            this.generalConfig = generalConfig;
        }

        public async Task CreateDocumentAsync(Document doc)
        {
            await CreateDocumentsAsync(new List<Document>(1) { doc });
        }

        /// <summary>
        /// The subscription comes from the first document only, so every document in the list is
        /// assumed to belong to it. An empty list makes First throw InvalidOperationException
        /// before anything is billed. Each document yields its own transaction with no entity
        /// attached.
        /// </summary>
        public async Task CreateDocumentsAsync(List<Document> docs)
        {
            var sub = docs.First().Subscription;
            await createAsync(sub, TransactionTypes.Document, docs.ConvertAll(d => (Guid?)d.Id));
        }

        /// <summary>
        /// Bills an ICP signature for a signer and, when the timestamper is enabled for this
        /// document, a second Timestamper transaction for the same signer, so one signature can
        /// cost two transactions.
        /// </summary>
        public async Task CreateSignatureAsync(Document doc, Entities.Signer signer)
        {
            await createAsync(doc, TransactionTypes.ICPSignature, EntityTypes.Signer, signer.Id);
            if (subscriptionService.CheckTimestamperEnabled(doc.Subscription, doc.TimestampEnabled))
            {
                await createAsync(doc, TransactionTypes.Timestamper, EntityTypes.Signer, signer.Id);
            }
        }

        /// <summary>
        /// Same two-step pattern as the signer overload, with the sign-rule user recorded as the
        /// entity.
        /// </summary>
        public async Task CreateSignatureAsync(Document doc, SignRuleUser signRuleUser)
        {
            await createAsync(doc, TransactionTypes.ICPSignature, EntityTypes.SignRuleUser, signRuleUser.Id);
            if (subscriptionService.CheckTimestamperEnabled(doc.Subscription, doc.TimestampEnabled))
            {
                await createAsync(doc, TransactionTypes.Timestamper, EntityTypes.SignRuleUser, signRuleUser.Id);
            }
        }

        /// <summary>
        /// Electronic counterpart of CreateSignatureAsync: the timestamper charge follows the same
        /// rule and is added on top of the ElectronicSignature transaction.
        /// </summary>
        public async Task CreateEletronicSignatureAsync(Document doc, Entities.Signer signer)
        {
            await createAsync(doc, TransactionTypes.ElectronicSignature, EntityTypes.Signer, signer.Id);
            if (subscriptionService.CheckTimestamperEnabled(doc.Subscription, doc.TimestampEnabled))
            {
                await createAsync(doc, TransactionTypes.Timestamper, EntityTypes.Signer, signer.Id);
            }
        }

        public async Task CreateEletronicSignatureAsync(Document doc, SignRuleUser signRuleUser)
        {
            await createAsync(doc, TransactionTypes.ElectronicSignature, EntityTypes.SignRuleUser, signRuleUser.Id);
            if (subscriptionService.CheckTimestamperEnabled(doc.Subscription, doc.TimestampEnabled))
            {
                await createAsync(doc, TransactionTypes.Timestamper, EntityTypes.SignRuleUser, signRuleUser.Id);
            }
        }

        /// <summary>
        /// Approvals are billed once, with no timestamper charge, unlike signatures.
        /// </summary>
        public async Task CreateApprovalAsync(Document doc, Approver approver)
        {
            await createAsync(doc, TransactionTypes.Approval, EntityTypes.Approver, approver.Id);
        }

        public async Task CreateApprovalAsync(Document doc, ApproverRuleUser approverRuleUser)
        {
            await createAsync(doc, TransactionTypes.Approval, EntityTypes.ApproverRuleUser, approverRuleUser.Id);
        }

        public async Task CreateSmsAuthenticationCodeAsync(Document doc, User user)
        {
            await createAsync(doc, TransactionTypes.SmsAuthenticationCode, EntityTypes.User, user.Id);
        }

        public async Task CreateWhatsappAuthenticationCodeAsync(Document doc, User user)
        {
            await createAsync(doc, TransactionTypes.WhatsappAuthenticationCode, EntityTypes.User, user.Id);
        }

        public async Task CreateDatavalidAsync(Document doc, User user)
        {
            await createAsync(doc, TransactionTypes.Datavalid, EntityTypes.User, user.Id);
        }

        public async Task CreateLivenessAsync(Document doc, User user)
        {
            await createAsync(doc, TransactionTypes.Liveness, EntityTypes.User, user.Id);
        }

        public async Task CreateIdScanAsync(Document doc, User user)
        {
            await createAsync(doc, TransactionTypes.IdScan, EntityTypes.User, user.Id);
        }

        public async Task CreateIdScanSelfieAsync(Document doc, User user)
        {
            await createAsync(doc, TransactionTypes.IdScanSelfie, EntityTypes.User, user.Id);
        }

        public async Task CreatePixAuthenticationAsync(Document doc, User user)
        {
            await createAsync(doc, TransactionTypes.PixAuthentication, EntityTypes.User, user.Id);
        }

        /// <summary>
        /// Document-free Datavalid charge: a null docIds list yields a single transaction with no
        /// DocumentId. Any agent that is not a User is recorded as LegalPerson.
        /// </summary>
        public async Task CreateDatavalidAsync(Subscription sub, Agent agent)
        {
            await createAsync(sub, TransactionTypes.Datavalid, (List<Guid?>)null, agent is User ? EntityTypes.User : EntityTypes.LegalPerson, agent.Id);
        }

        public async Task CreateEnvelopeAsync(Document doc)
        {
            await createAsync(doc, TransactionTypes.Envelope);
        }

        /// <summary>
        /// Only SMS and WhatsApp recipients are billable here; any other recipient type throws
        /// NotSupportedException before anything is recorded.
        /// </summary>
        public async Task CreateNotificationsAsync(Subscription sub, List<Notification> notification, Agent agent, RecipientType recipientType)
        {
            EntityTypes? actor = null;
            TransactionTypes transactionType;
            switch (recipientType)
            {
                case RecipientType.Sms:
                    transactionType = TransactionTypes.SmsAuthenticationCode;
                    break;
                case RecipientType.Whatsapp:
                    transactionType = TransactionTypes.WhatsappAuthenticationCode;
                    break;
                default:
                    throw new NotSupportedException($"Recipient type not supported: {recipientType}");
            }

            // A null agent leaves both entity type and entity id null on every transaction.
            if (agent != null)
            {
                actor = agent is User ? EntityTypes.User : EntityTypes.LegalPerson;
            }
            // One transaction per notification, each carrying that notification's DocumentId, so
            // three SMS notifications produce three SmsAuthenticationCode transactions on the same
            // invoice.
            await createAsync(sub, transactionType, notification.ConvertAll(n => n.DocumentId), actor, agent?.Id);
        }

        /// <summary>
        /// Wraps the document id in a one-element list so document-based charges produce exactly
        /// one transaction.
        /// </summary>
        private async Task createAsync(Document doc, TransactionTypes transactionType, EntityTypes? entityType = null, Guid? entityId = null)
        {
            var sub = doc.Subscription;
            await createAsync(sub, transactionType, new List<Guid?>(1) { doc.Id }, entityType, entityId);
        }

        /// <summary>
        /// Check order matters: with billing globally disabled even a blocked subscription passes
        /// silently, and a blocked subscription throws even when its own billing is disabled.
        /// </summary>
        private async Task createAsync(Subscription sub, TransactionTypes transactionType, List<Guid?> docIds = null, EntityTypes? entityType = null, Guid? entityId = null)
        {
            if (!billingConfig.Value.Enabled)
            {
                return;
            }
            if (sub.IsBlocked)
            {
                throw exception.Api(ErrorCodes.SubscriptionBlocked);
            }
            if (sub.IsBillingDisabled)
            {
                return;
            }

            // The transaction keeps the raw current instant, while the invoice month is taken from
            // that instant converted to the configured default time zone. For example, if that
            // zone is three hours behind the offset of now, a call at 01:00 on the first of a
            // month is billed to the previous month's invoice.
            DateTimeOffset date = timeService.GetDateNow();
            DateTimeOffset localDate = date.ToDefaultTimeZone(generalConfig);
            var invoice = await invoiceService.GetOrCreateAsync(localDate.Year, localDate.Month, sub);
            List<Transaction> transactions;
            // A non-null but empty list produces zero transactions, while a null list produces
            // exactly one transaction without a document.
            if (docIds != null)
            {
                transactions = docIds.ConvertAll(docId => new Transaction
                {
                    Date = date,
                    DocumentId = docId,
                    Invoice = invoice,
                    Type = transactionType,
                    EntityType = entityType,
                    EntityId = entityId,
                });
            }
            else
            {
                transactions = new List<Transaction>(1)
                {
                    new Transaction
                    {
                        Date = date,
                        Invoice = invoice,
                        Type = transactionType,
                        EntityType = entityType,
                        EntityId = entityId,
                    }
                };
            }
            // The invoice service receives the whole batch and its type before the transactions
            // are queued on the context, so both see the same objects, all linked to the same
            // invoice.
            await invoiceService.IncrementTransactionsAsync(invoice, transactionType, transactions);
            await dbContext.AddRangeAsync(transactions);
        }
    }
}
