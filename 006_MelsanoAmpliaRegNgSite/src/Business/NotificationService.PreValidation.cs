/*
 * Sends pre-validation and order-review emails either to the order's validation agent or to the
 * certificate holder. Each public method loads the order from the notification's OrderId, builds a
 * localized subject and a formatted body, and sends it through the email sender. After the send it
 * stamps the notification's EmailSentDate, records an event and adds a +1 order transaction.
 * Holder-facing methods build a fresh pre-validation link through createPreValidationLink. When an
 * OTP is passed, they also record its delivery details through registerPreValidationOtpSent, using
 * the message id the sender returns. All state changes come after SendAsync returns, so a throwing
 * send leaves the notification unstamped.
 */
using System;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.EmailSender;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class NotificationService
{
    /// <summary>
    /// Emails the validation agent, looked up by the order's ValidationAgentId within its
    /// RegistrationAuthorityId, and marks the notification completed. OrderId and ValidationAgentId
    /// must be set, because reading .Value on a null nullable throws InvalidOperationException.
    /// </summary>
    public async Task SendPreValidationCompletedAlertAsync(Notification notification)
    {
        var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
        var validationAgent = await registrationAgentRepository.SelectByUserAndSubscriptionAsync(order.ValidationAgentId!.Value, order.RegistrationAuthorityId);
            var subject = this.localizer["PreValidationCompletedSubject", order.Number!];
            var content = this.mailFormatter.FormatPreValidationCompleted(order, validationAgent!);
        
            var emailMessage = new EmailMessage(validationAgent.EmailAddress, subject, content, true);
            await this.emailSender.SendAsync(emailMessage);
    
        // These lines run only after SendAsync returns, so a send failure propagates before any
        // completion state, event or transaction is recorded.
        notification.EmailSentDate = this.timeProvider.Now;
        notification.IsCompleted = true;
        this.entitiesRepository.AddEvent(null, EventTypes.PreRevisaoConcluidaAlertaEnviado, order, null, null);
        this.orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.PreValidationCompletedAlert, + 1);
    }

    /// <summary>
    /// Uses the same agent lookup and send path as the pre-validation alert, but this method sets
    /// only EmailSentDate and leaves IsCompleted as it was.
    /// </summary>
    public async Task SendOrderApprovedAlertAsync(Notification notification)
    {
        var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
        var validationAgent = await registrationAgentRepository.SelectByUserAndSubscriptionAsync(order.ValidationAgentId!.Value, order.RegistrationAuthorityId);
        var subject = this.localizer["OrderApprovedSubject", order.Number!];
        var content = this.mailFormatter.FormatOrderApproved(order, validationAgent!);
        
        var emailMessage = new EmailMessage(validationAgent.EmailAddress, subject, content, true);
        await this.emailSender.SendAsync(emailMessage);
        
        notification.EmailSentDate = this.timeProvider.Now;
        this.entitiesRepository.AddEvent(null, EventTypes.OperacaoAprovadaAlertaEnviado, order, null, null);
        this.orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.OrderApprovedAlert, + 1);
    }

    public async Task SendOrderPendencyAlertAsync(Notification notification)
    {
        var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
        var validationAgent = await registrationAgentRepository.SelectByUserAndSubscriptionAsync(order.ValidationAgentId!.Value, order.RegistrationAuthorityId);
        // The order's status transitions are loaded in ascending order and passed to the
        // formatter. With them goes holder info from the service that matches the order's
        // certificate format.
        var orderStatusTransitionModelList = await this.orderRepository.ListPaginatedOrderStatusTransitionsAsync(order, new PaginatedSearchParams { Order = PaginationOrders.Ascending });
        var subject = this.localizer["OrderPendencySubject", order.Number!];
        var content = this.mailFormatter.FormatOrderPendency(order, 
            validationAgent!,
            orderStatusTransitionModelList.Items,
            this.certificateFormatServiceProvider.GetService(order.CertificateFormat).GetHolderInfo(order));
        
        var emailMessage = new EmailMessage(validationAgent.EmailAddress, subject, content, true);
        await this.emailSender.SendAsync(emailMessage);
        
        notification.EmailSentDate = this.timeProvider.Now;
        this.entitiesRepository.AddEvent(null, EventTypes.PendenciaAlertaEnviado, order, null, null);
        this.orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.OrderPendencyAlert, + 1);
    }

    /// <summary>
    /// Emails the holder a pre-validation link and, when an OTP was issued, its code. If otp is
    /// null, otp?.Code passes null to the formatter and no OTP details are recorded.
    /// </summary>
    public async Task SendHolderEmailValidationAsync(Notification notification, IssuedOtp? otp)
    {
        var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
        var link = createPreValidationLink(order);
        var subject = this.localizer["HolderEmailValidation", order.Number!];
        var content = this.mailFormatter.FormatHolderEmailValidation(order, link, otp?.Code);

        var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
        var emailSendResult = await this.emailSender.SendAsync(emailMessage);
        // Uses the message id from the send result, so the OTP entity can be tied to the email
        // that actually went out.
        registerPreValidationOtpSent(order, otp, emailSendResult.MessageId);

        notification.EmailSentDate = this.timeProvider.Now;
        notification.IsCompleted = true;
        this.entitiesRepository.AddEvent(null, EventTypes.ValidacaoEmailTitularAlertaEnviado, order, null, null);
        this.orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.HolderEmailValidation, +1);
    }

    public async Task SendPreValidationRedoRequestedAsync(Notification notification, IssuedOtp? otp)
    {
        var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
        var link = createPreValidationLink(order);
        var subject = localizer["PreValidationRedoRequestedSubject", order.Number!];
        var content = mailFormatter.FormatPreValidationRedoRequested(order, link, otp?.Code);

        var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
        var emailSendResult = await emailSender.SendAsync(emailMessage);
        registerPreValidationOtpSent(order, otp, emailSendResult.MessageId);

        notification.EmailSentDate = timeProvider.Now;
        notification.IsCompleted = true;
        entitiesRepository.AddEvent(null, EventTypes.RequerimentoRevisaoValidacaoFeitoAlertaEnviado, order, null, null);
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.PreValidationRedoRequested, + 1);
    }
    
    /// <summary>
    /// Follows the same flow as the holder email validation and the redo request. Only the subject
    /// key, formatter method, event type and transaction subtype differ.
    /// </summary>
    public async Task SendPreValidationAttemptsReleasedAsync(Notification notification, IssuedOtp? otp)
    {
        var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
        var link = createPreValidationLink(order);
        var subject = localizer["PreValidationAttemptsReleasedSubject", order.Number!];
        var content = mailFormatter.FormatPreValidationAttemptsReleased(order, link, otp?.Code);

        var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
        var emailSendResult = await emailSender.SendAsync(emailMessage);
        registerPreValidationOtpSent(order, otp, emailSendResult.MessageId);

        notification.EmailSentDate = timeProvider.Now;
        notification.IsCompleted = true;
        entitiesRepository.AddEvent(null, EventTypes.TentativasLiberadasAlertaEnviado, order, null, null);
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.PreValidationAttemptsReleased, + 1);
    }

    /// <summary>
    /// Each call creates a new PreValidation OTP session and builds the link from the configured
    /// site URI and the session's second tuple item. Because it runs once per email, every message
    /// carries its own session.
    /// </summary>
    private string createPreValidationLink(Order order)
    {
        var otpSession = this.apiSessionProvider.CreateOtpSession(order, OtpPurposes.PreValidation);
        return Util.GetPreValidationLink(this.generalConfig.Value.GetSiteUri().ToString(), otpSession.Item2);
    }

    /// <summary>
    /// Records on the OTP entity when it was sent, by which sender and under which message id, and
    /// logs an OtpEmailSent event with the OTP's own purpose. A null sender name or message id is
    /// stored as an empty string. A null otp makes this a no-op, so callers may pass it
    /// unconditionally.
    /// </summary>
    private void registerPreValidationOtpSent(Order order, IssuedOtp? otp, string? messageId)
    {
        if (otp == null)
        {
            return;
        }

        otp.Entity.DateSent = this.timeProvider.Now;
        otp.Entity.SenderName = this.emailSender.Name ?? string.Empty;
        otp.Entity.MessageId = messageId ?? string.Empty;

        this.entitiesRepository.AddEvent(
            null,
            EventTypes.OtpEmailSent,
            order,
            null,
            new EventData { OtpPurpose = otp.Entity.Purpose });
    }
}
