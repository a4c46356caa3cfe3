/*
 * Each public Run method fills a WebhookEventArgs and calls sendAsync inside the base runner.
 * sendAsync resolves the organization, then the target webhooks, builds the payload once, and
 * delivers it to each webhook in turn. Every step that finds nothing ends the run quietly instead
 * of failing. The invoice-closed path is separate: it builds its payload here and delivers it to a
 * single webhook made from the billing settings. In that path the event args, subscription id and
 * document id are passed as null.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

/// <summary>
/// Sends an event to an organization's webhooks: the event's payload is built by WebhookEventFactory
/// from the arguments the job keeps (so a resend can build it again), and each webhook's delivery is
/// sent and recorded by WebhookService. Overloads with a webhook id send to that webhook only; the
/// others send to every active webhook of the organization. A closed invoice goes to the billing
/// webhook of the instance settings.
/// </summary>
public class WebhookJob : BaseJob, IWebhookJob
{
    /// <summary>
    /// Finds the organization's webhooks, reads the billing webhook settings, and performs and
    /// records each delivery.
    /// </summary>
    private readonly WebhookService webhookService;
    private readonly WebhookEventFactory eventFactory;
    /// <summary>
    /// Used only to find a single-document event's organization.
    /// </summary>
    private readonly DocumentRepository documentRepository;
    private readonly SubscriptionRepository subscriptionRepository;
    /// <summary>
    /// This field and the next three serve only the invoice-closed path.
    /// </summary>
    private readonly InvoiceRepository invoiceRepository;
    private readonly InvoiceService invoiceService;
    private readonly SettingService settingService;
    private readonly ModelConverter modelConverter;

    public WebhookJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, WebhookService webhookService,
        WebhookEventFactory eventFactory, DocumentRepository documentRepository, SubscriptionRepository subscriptionRepository,
        InvoiceRepository invoiceRepository, InvoiceService invoiceService, SettingService settingService, ModelConverter modelConverter)
        : base(loggerFactory, executionLocator)
    {
        this.webhookService = webhookService;
        this.eventFactory = eventFactory;
        this.documentRepository = documentRepository;
        this.subscriptionRepository = subscriptionRepository;
        this.invoiceRepository = invoiceRepository;
        this.invoiceService = invoiceService;
        this.settingService = settingService;
        this.modelConverter = modelConverter;
    }

    /// <summary>
    /// The run ends without sending when the invoice is missing, no billing settings are stored, or
    /// the settings have no URL.
    /// </summary>
    public Task RunInvoiceClosedAsync(int invoiceId, IJobCancellationToken ct)
        => RunAsync($"invoice {invoiceId}", ct, async token =>
        {
            var invoice = await invoiceRepository.SelectByIdAsync(invoiceId);
            var settings = await webhookService.GetWebhookSettingsAsync(await settingService.GetValueAsync(Constants.Settings.BillingWebhookSettingsJsonStorageId));
            if (invoice == null || settings == null || string.IsNullOrEmpty(settings.Url)) return;
            // If the invoice does not carry its subscription, it is loaded including deleted ones,
            // so an invoice of a deleted organization still names its organization.
            var subscription = invoice.Subscription ?? await subscriptionRepository.SelectByIdAsync(invoice.SubscriptionId, includeDeleted: true);
            var model = new WebhookModel
            {
                Type = WebhookTypes.InvoiceClosed,
                Data = new InvoiceClosedModel
                {
                    Id = invoice.Id,
                    Month = invoice.Month,
                    Year = invoice.Year,
                    Value = invoice.Value,
                    InvoiceTotals = await invoiceService.GetInvoiceTotalsAsync(invoice),
                    Organization = modelConverter.ToOrganizationModel(subscription),
                },
            };
            // The target is built from the instance settings, not taken from the organization's
            // webhooks.
            var billingWebhook = new WebhookJson { Url = settings.Url, AuthType = settings.AuthType, Token = settings.Token };
            // The null arguments take the places where sendAsync passes the event args, the
            // subscription id and the document id.
            await webhookService.DeliverEventAsync(billingWebhook, model, null, null, null, token);
        });

    /// <summary>
    /// Most events come in pairs: this form goes to every active webhook and the next one to a
    /// single webhook. Paused and resumed events exist only in the single-webhook form.
    /// </summary>
    public Task RunDocumentConcludedAsync(Guid documentId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentConcluded, DocumentId = documentId }, null, null, ct);

    public Task RunDocumentConcludedAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentConcluded, DocumentId = documentId }, null, webhookId, ct);

    /// <summary>
    /// flowActionId and ruleUserId may be null and are carried into the args unchanged.
    /// </summary>
    public Task RunDocumentRefusedAsync(Guid documentId, Guid? flowActionId, Guid? ruleUserId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentRefused, DocumentId = documentId, FlowActionId = flowActionId, RuleUserId = ruleUserId }, null, null, ct);

    public Task RunDocumentRefusedAsync(Guid documentId, Guid? flowActionId, Guid? ruleUserId, Guid webhookId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentRefused, DocumentId = documentId, FlowActionId = flowActionId, RuleUserId = ruleUserId }, null, webhookId, ct);

    public Task RunDocumentApprovedAsync(Guid documentId, Guid flowActionId, Guid userId, IJobCancellationToken jct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentApproved, DocumentId = documentId, FlowActionId = flowActionId, UserId = userId }, null, null, jct);

    public Task RunDocumentApprovedAsync(Guid documentId, Guid flowActionId, Guid userId, Guid webhookId, IJobCancellationToken jct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentApproved, DocumentId = documentId, FlowActionId = flowActionId, UserId = userId }, null, webhookId, jct);

    public Task RunDocumentSignedAsync(Guid documentId, Guid flowActionId, Guid userId, IJobCancellationToken jct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentSigned, DocumentId = documentId, FlowActionId = flowActionId, UserId = userId }, null, null, jct);

    public Task RunDocumentSignedAsync(Guid documentId, Guid flowActionId, Guid userId, Guid webhookId, IJobCancellationToken jct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentSigned, DocumentId = documentId, FlowActionId = flowActionId, UserId = userId }, null, webhookId, jct);

    public Task RunDocumentCanceledAsync(Guid documentId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentCanceled, DocumentId = documentId }, null, null, ct);

    public Task RunDocumentCanceledAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentCanceled, DocumentId = documentId }, null, webhookId, ct);

    public Task RunDocumentPausedAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentPaused, DocumentId = documentId }, null, webhookId, ct);

    /// <summary>
    /// The user who resumed the document travels as the args' UserId.
    /// </summary>
    public Task RunDocumentResumedAsync(Guid documentId, Guid resumedById, Guid webhookId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentResumed, DocumentId = documentId, UserId = resumedById }, null, webhookId, ct);

    public Task RunDocumentExpiredAsync(Guid documentId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentExpired, DocumentId = documentId }, null, null, ct);

    public Task RunDocumentExpiredAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentExpired, DocumentId = documentId }, null, webhookId, ct);

    /// <summary>
    /// Batch events have no single document, so the args come from stored blob content and the
    /// organization is given explicitly. The job name then shows the blob id.
    /// </summary>
    public Task RunDocumentsCreatedAsync(string argsBlobStorageId, Guid subscriptionId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentsCreated, ArgsBlobStorageId = argsBlobStorageId }, subscriptionId, null, ct);

    public Task RunDocumentsCreatedAsync(string argsBlobStorageId, Guid subscriptionId, Guid webhookId, IJobCancellationToken ct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentsCreated, ArgsBlobStorageId = argsBlobStorageId }, subscriptionId, webhookId, ct);

    /// <summary>
    /// One method serves both targets: a null webhookId sends to every active webhook, and a value
    /// sends to that webhook only.
    /// </summary>
    public Task RunDocumentDeletedAsync(string argsBlobStorageId, Guid subscriptionId, Guid? webhookId, DocumentsDeletedAction action, IJobCancellationToken jct)
        => sendAsync(new WebhookEventArgs { Type = WebhookTypes.WhenDocumentsDeleted, ArgsBlobStorageId = argsBlobStorageId, DeletedAction = action }, subscriptionId, webhookId, jct);

    /// <summary>
    /// The organization is the document's (single-document events) or the one given (batches). No
    /// payload (the document or the acting user is gone, or the event does not apply) sends nothing.
    /// </summary>
    private Task sendAsync(WebhookEventArgs args, Guid? subscriptionId, Guid? webhookId, IJobCancellationToken ct)
        => RunAsync($"{args.Type} {args.DocumentId?.ToString() ?? args.ArgsBlobStorageId}", ct, async token =>
        {
            // Every caller that passes no subscription id sets DocumentId. The document is looked
            // up including deleted ones, so events about deleted documents still find their
            // organization.
            if (subscriptionId == null)
            {
                var document = await documentRepository.SelectByIdAsync(args.DocumentId.Value, includeDeleted: true);
                if (document == null) return;
                subscriptionId = document.SubscriptionId;
            }
            // When no subscription is found for the id, the run ends here.
            var subscription = await subscriptionRepository.SelectByIdAsync(subscriptionId.Value);
            if (subscription == null) return;

            // For a single webhook, a null lookup result is filtered out, leaving an empty list
            // that stops the run below.
            var webhooks = webhookId != null
                ? new List<WebhookJson> { await webhookService.GetWebhookAsync(subscription, webhookId) }.Where(w => w != null).ToList()
                : await webhookService.GetWebhooksAsync(subscription);
            // With no target, the payload is never built, so the event factory does no work.
            if (webhooks.Count == 0) return;

            // The payload is built once from the stored args and reused for every webhook. A null
            // payload stops the run.
            var model = await eventFactory.BuildAsync(args, token);
            if (model == null) return;

            foreach (var webhook in webhooks)
            {
                // Deliveries are awaited one after another in list order, each passing the
                // organization and document ids for the record.
                await webhookService.DeliverEventAsync(webhook, model, args, subscription.Id, args.DocumentId, token);
            }
        });
}
