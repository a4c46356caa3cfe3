/*
 * Sends order notifications to certificate holders by email, SMS or both, and delivers one-time
 * codes. Combined notifications go through sendEmailAndSmsAsync, which runs the email and SMS
 * helpers only for channels without a sent date and collects any failures. It then sets
 * IsCompleted from both dates and rethrows the failures together. Each helper that actually sends
 * loads the order, formats the message, sends it, stamps its channel's date, records an event and
 * adds a +1 order transaction. Email-only senders set IsCompleted themselves, while the OTP
 * methods take an order directly and return the provider's message id and sender name instead of
 * updating a Notification.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.AmpliaRegNg.Site.Validators;
using Microsoft.AspNetCore.DataProtection;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class NotificationService
{
	private readonly OrderRepository orderRepository;
	private readonly IEmailSender emailSender;
	private readonly MailFormatter mailFormatter;
	private readonly IDataProtectionProvider dataProtectionProvider;
	private readonly IStringLocalizer<NotificationService> localizer;
	private readonly ISmsSender smsSender;
	private readonly SmsFormatter smsFormatter;
	private readonly BlobStorage blobStorage;
	private readonly ILogger<NotificationService> logger;
	private readonly IOptions<AppSmsOptions> smsOptions;
	private readonly IOptions<FileNames> fileNames;
	private readonly HolderRepository holderRepository;
	private readonly IAccessTicketProvider accessTicketProvider;
	/// <summary>
	/// Lazy defers constructing the SecureRandom until Value is first read.
	/// </summary>
	private readonly Lazy<Pki.SecureRandom> secureRandom = new(() => new Pki.SecureRandom());
	private readonly IOptions<GeneralConfig> generalConfig;
	private readonly ITimeProvider timeProvider;
	private readonly IOptions<CertificateRenewalAlertConfig> certificateRenewalConfig;
	private readonly RegistrationAgentRepository registrationAgentRepository;
	private readonly ApiSessionProvider apiSessionProvider;
	private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;
	private readonly IOptions<AppGeneralConfig> appConfig;
	private readonly IOptions<OrderConfig> orderConfig;
	private readonly EntitiesRepository entitiesRepository;
	private readonly OrderTransactionService orderTransactionService;

	/// <summary>
	/// Stores every injected dependency as given and does no other work.
	/// </summary>
	public NotificationService(OrderRepository orderRepository,
    	IEmailSender emailSender,
        MailFormatter mailFormatter,
		IDataProtectionProvider dataProtectionProvider,
        IStringLocalizer<NotificationService> localizer,
        ISmsSender smsSender,
        SmsFormatter smsFormatter,
        BlobStorage blobStorage, 
        ILogger<NotificationService> logger, 
        IOptions<AppSmsOptions> smsOptions, 
        IOptions<FileNames> fileNames, 
        HolderRepository holderRepository, 
        IAccessTicketProvider accessTicketProvider, 
        IOptions<GeneralConfig> generalConfig,
        ITimeProvider timeProvider,
        IOptions<CertificateRenewalAlertConfig> certificateRenewalConfig,
        RegistrationAgentRepository registrationAgentRepository,
        ApiSessionProvider apiSessionProvider,
        CertificateFormatServiceProvider certificateFormatServiceProvider,
        EntitiesRepository entitiesRepository,
        OrderTransactionService orderTransactionService,
        IOptions<AppGeneralConfig> appConfig,
        IOptions<OrderConfig> orderConfig)
	{
		this.orderRepository = orderRepository;
        this.emailSender = emailSender;
        this.mailFormatter = mailFormatter;
		this.dataProtectionProvider = dataProtectionProvider;
        this.localizer = localizer;
        this.smsSender = smsSender;
        this.smsFormatter = smsFormatter;
        this.blobStorage = blobStorage;
        this.logger = logger;
        this.smsOptions = smsOptions;
        this.fileNames = fileNames;
        this.holderRepository = holderRepository;
        this.accessTicketProvider = accessTicketProvider;
        this.generalConfig = generalConfig;
        this.timeProvider = timeProvider;
        this.certificateRenewalConfig = certificateRenewalConfig;
        this.registrationAgentRepository = registrationAgentRepository;
        this.apiSessionProvider = apiSessionProvider;
        this.certificateFormatServiceProvider = certificateFormatServiceProvider;
        this.appConfig = appConfig;
        this.orderConfig = orderConfig;
        this.entitiesRepository = entitiesRepository;
        this.orderTransactionService = orderTransactionService;
    }

	/// <summary>
	/// Drives the combined email-and-SMS notifications. A channel is attempted only while its sent
	/// date is null, so calling this again after a partial failure retries just the missing
	/// channel. A failure in one channel does not stop the other; each failure is logged as a
	/// warning and collected.
	/// </summary>
	private async Task sendEmailAndSmsAsync(Notification notification, Func<Notification, Task> emailAsyncFunc, Func<Notification, Task> smsAsyncFunc)
	{
		List<Exception> exceptions = new();

		if (!notification.EmailSentDate.HasValue)
		{
			try
			{
				await emailAsyncFunc(notification);
			}
			catch (Exception e)
			{
				exceptions.Add(e);
				logger.LogWarning(e, "Failed to send email");
			}
		}

		// When SMS is disabled in options, the SMS helper is never called and SmsSentDate keeps
		// whatever value it already had.
		if (!this.smsOptions.Value.Disabled)
		{
			if (!notification.SmsSentDate.HasValue)
			{
				try
				{
					await smsAsyncFunc(notification);
				}
				catch (Exception e)
				{
					exceptions.Add(e);
					logger.LogWarning(e, "Failed to send sms");
				}
			}
		}


		// This is computed before rethrowing, so partial progress stays on the notification.
		// Completion needs both dates, so any path that leaves SmsSentDate unset keeps it false,
		// for example an SMS helper returning early when CanSendTo rejects the phone.
		notification.IsCompleted = notification.EmailSentDate.HasValue && notification.SmsSentDate.HasValue;


		// Failures from both channels surface together in one AggregateException, raised only
		// after the notification state has been updated.
		if (exceptions.Count > 0)
		{
			throw new AggregateException(exceptions);
		}
	}

    public Task SendOnlineIssuanceAsync(Notification notification)
    {
		return this.sendEmailAndSmsAsync(notification, this.sendOnlineIssuanceEmailAsync, this.sendOnlineIssuanceSmsAsync);
    }

    /// <summary>
    /// Email helpers stamp EmailSentDate only after SendAsync returns. If the send throws, the date
    /// stays null and the wrapper will try this channel again on the next call.
    /// </summary>
    private async Task sendOnlineIssuanceEmailAsync(Notification notification)
	{
		var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
		var subject = this.localizer["OnlineIssueSubject", order.Number!];
        // The second issue key is derived from the order through the data protection provider and
        // placed in the message body.
        var issueKey2 = order.GetIssueKey2(dataProtectionProvider);
        var content = this.mailFormatter.FormatOnlineIssuance(issueKey2, order);

		var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
		await this.emailSender.SendAsync(emailMessage);
        
        notification.EmailSentDate = timeProvider.Now;

        entitiesRepository.AddEvent(null, EventTypes.OnlineIssuanceAlertEmailed, order, null, null);
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.OnlineIssuanceEmail, + 1 );
    }

    private async Task sendOnlineIssuanceSmsAsync(Notification notification)
    {

        var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);

        // Returns without stamping SmsSentDate, recording an event or adding a transaction when
        // the SMS sender cannot reach the holder's phone.
        if (!this.smsSender.CanSendTo(order.Holder.Phone))
        {
            return;
        }
        
		var issueKey2 = order.GetIssueKey2(this.dataProtectionProvider);
		var smsMessage = this.smsFormatter.FormatOnlineIssuance(issueKey2, order);

		// The null-forgiving Phone! is reached only after CanSendTo has accepted that phone.
		await this.smsSender.SendAsync(order.Holder.Phone!, smsMessage);
        
        notification.SmsSentDate = timeProvider.Now;

        entitiesRepository.AddEvent(null, EventTypes.OnlineIssuanceAlertSmsSent, order, null, null);
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.OnlineIssuanceSms, + 1 );
	}

	public Task SendIssueCertificateAsync(Notification notification)
	{
		return this.sendEmailAndSmsAsync(notification, this.sendIssueCertificateEmailAsync, this.sendIssueCertificateSmsAsync);
	}

	private async Task sendIssueCertificateEmailAsync(Notification notification)
	{
		var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
		var subject = this.localizer["IssueCertificateSubject", order.Number!];
        
		var issueKey2 = order.GetIssueKey2(this.dataProtectionProvider);
		var content = this.mailFormatter.FormatIssueCertificate(issueKey2, order);

		var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
		await this.emailSender.SendAsync(emailMessage);
        
        notification.EmailSentDate = timeProvider.Now;
        
        entitiesRepository.AddEvent(null, EventTypes.IssuanceAlertTranpsortServicesEmailed, order, null, null);
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.IssuanceEmail, + 1 );
	}

	private async Task sendIssueCertificateSmsAsync(Notification notification)
	{
		var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);

		if (!this.smsSender.CanSendTo(order.Holder.Phone))
		{
			return;
		}
		
		var issueKey2 = order.GetIssueKey2(this.dataProtectionProvider);
		var smsMessage = this.smsFormatter.FormatIssueCertificate(issueKey2, order);

		await this.smsSender.SendAsync(order.Holder.Phone!, smsMessage);
        
        notification.SmsSentDate = timeProvider.Now;

        entitiesRepository.AddEvent(null, EventTypes.IssuanceAlertTransportServicesSmsSent, order, null, null);
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.IssuanceSms, + 1);
	}

	/// <summary>
	/// Email-only path that sends one agreement attachment and marks the notification completed
	/// directly, without going through sendEmailAndSmsAsync.
	/// </summary>
	public async Task SendCertificateIssuedAsync(Notification notification)
	{
		var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);

		var subject = this.localizer["CertificateIssuedSubject", order.Number!];
		var content = this.mailFormatter.FormatCertificateIssued(order);

		List<EmailAttachment> attachments = new();
		
		// For the Caldenia generator, every issue type except AppPhotoId attaches the signed
		// validation agreement. All other cases attach the plain agreement. Both are sent under
		// the same Agreement file name.
		if (appConfig.Value.DocumentGenerator == Classes.DocumentGenerators.Caldenia && order.IssueType != IssueTypes.AppPhotoId)
		{
			attachments.Add(
				await this.getCertificateIssuedAttachmentAsync(
				BlobStorageFolders.SignedValidationAgreements,
				order.SignedValidationAgreementStorageId.ToString()));
		}
		else
		{
			attachments.Add(
				await this.getCertificateIssuedAttachmentAsync(
				BlobStorageFolders.Agreements,
				order.AgreementStorageId.ToString()));

		}

		// The attachment list always holds exactly one entry here, added by whichever branch above
		// ran.
		var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true)
		{
			Attachments = attachments
		};
		await this.emailSender.SendAsync(emailMessage);
        
        notification.EmailSentDate = this.timeProvider.Now;

		notification.IsCompleted = true;

        entitiesRepository.AddEvent(null, EventTypes.IssuedAlertSent, order, null, null);
		orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.CertificateIssuedEmail, + 1);
	}

	public async Task SendCertificateRevokedAsync(Notification notification)
	{
		var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);

		var subject = this.localizer["CertificateRevoked", order.Number!];
		var content = this.mailFormatter.FormatCertificateRevoked(order);
		// The list can be empty when the holder has no revocation files and the order has no
		// revocation document; the email is still sent.
		var attachments = await this.getRevocationAttachmentsAsync(order);

		var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true)
		{
			Attachments = attachments
		};
		await this.emailSender.SendAsync(emailMessage);

		notification.EmailSentDate = this.timeProvider.Now;
		
		notification.IsCompleted = true;

        entitiesRepository.AddEvent(null, EventTypes.RovocationAlert, order, null, null);
		orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.CertificateRevokedEmail, + 1);
    }

	/// <summary>
	/// Reads the blob named by name from the given folder and wraps it as an application/pdf
	/// attachment.
	/// </summary>
	private async Task<EmailAttachment> getCertificateIssuedAttachmentAsync(BlobStorageFolders folder, string name)
	{
		var blob = await this.blobStorage.GetAsync(folder, name);
		return new EmailAttachment(blob, this.fileNames.Value.Agreement, "application/pdf");
	}

	private async Task<List<EmailAttachment>> getRevocationAttachmentsAsync(Order order)
	{
		// Files are looked up by the order's holder, not by the order, so every Revocation-type
		// file of that holder is attached, each under its stored FileName.
		var holderFiles = await this.holderRepository.SelectFilesByTypeAsync(order.Holder.Id, HolderFileTypes.Revocation);
		
		List<EmailAttachment> attachments = new();
		foreach (var file in holderFiles)
		{
			var blob = await this.blobStorage.GetAsync(BlobStorageFolders.HolderFiles, file.Id);
			attachments.Add(new EmailAttachment(blob, file.FileName!, "application/pdf"));
		}

		// The agent's revocation request letter is appended last, and only when the order holds
		// its storage id.
		if (order.RevocationDocumentStorageId.HasValue)
        {
			var blob = await this.blobStorage.GetAsync(BlobStorageFolders.AgentRevokeDocuments, order.RevocationDocumentStorageId.Value);
			attachments.Add(new EmailAttachment(blob, this.fileNames.Value.RevocationRequestLetter, "application/pdf"));
        }

		return attachments;
	}

	/// <summary>
	/// Reads the order from notification.Order instead of loading it by id, so that navigation must
	/// already be populated and CertificateValidityEndDate must be set.
	/// </summary>
	public async Task SendCertificationRenewalAlertAsync(Notification notification)
	{
		var order = notification.Order;
		// Whether the certificate has expired is judged against the exact current time, while days
		// is measured against the end of today in the default time zone.
		var expired = this.timeProvider.Now > order.CertificateValidityEndDate!.Value;
		var nowToday = this.timeProvider.GetTodaysEnd(this.generalConfig.Value.GetDefaultTimeZoneInfo());
		// Ceiling followed by Abs turns the gap into whole days. Taking today's end as midnight:
		// an end date tomorrow at 10:00 gives about 0.42, which ceils to 1 ("tomorrow"). An end
		// today at 20:00 gives about -0.17, which ceils to -0 and Abs makes 0 ("today"). An end
		// yesterday at 10:00 gives about -1.58, which ceils to -1 and Abs makes 1 ("yesterday").
		var days = (int)Math.Abs(Math.Ceiling((order.CertificateValidityEndDate!.Value - nowToday).TotalDays));

		// Configured subjects are tried first, choosing the expired or expiring set.
		var subject =
			expired ? 
				formatString(days, 
					this.certificateRenewalConfig.Value.ExpiredTodaySubject, 
					this.certificateRenewalConfig.Value.ExpiredYesterdaySubject,
					this.certificateRenewalConfig.Value.ExpiredSubject) :
				formatString(days, 
					this.certificateRenewalConfig.Value.ExpiresTodaySubject,
					this.certificateRenewalConfig.Value.ExpiresTommorowSubject,
					this.certificateRenewalConfig.Value.ExpiresSubject);

		// A null or empty subject, for instance from an unset "many" template when days is above
		// 1, falls back to the localized resources with the same today, one-day or many choice.
		if (String.IsNullOrEmpty(subject))
		{
			subject =
				expired ?
				formatString(days,
					this.localizer["CertificateRenewalAlertExpiredTodaySubject"],
					this.localizer["CertificateRenewalAlertExpiredYesterdaySubject"],
					this.localizer["CertificateRenewalAlertExpiredSubject"]) :
				formatString(days,
					this.localizer["CertificateRenewalAlertExpiresTodaySubject"],
					this.localizer["CertificateRenewalAlertExpiresTommorowSubject"],
					this.localizer["CertificateRenewalAlertExpiresSubject"]);
		}

		var content = this.mailFormatter.FormatCertificationRenewalAlert(order, expired);

		var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
		await this.emailSender.SendAsync(emailMessage);
        
        notification.EmailSentDate = this.timeProvider.Now;

		notification.IsCompleted = true;

        entitiesRepository.AddEvent(null, EventTypes.RenewalAlert, order, null, null);
		orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.CertificateRenewalAlertEmail, + 1);
	}

	/// <summary>
	/// Returns zero for 0 and one for 1; otherwise it formats many with the count as {0}. For count
	/// 5 and many "in {0} days" the result is "in 5 days". A null or empty many is returned as is,
	/// which lets the caller detect it.
	/// </summary>
	private static string formatString(int count, string zero, string one, string many)
	{
		if (count == 0)
		{
			return zero;
		}

		if (count == 1)
		{
			return one;
		}

		if (!string.IsNullOrEmpty(many))
		{
			return string.Format(many, count);
		}

		return many;
	}

	public Task SendAgentCertificateIssuanceAlertAsync(Notification notification)
	{
		return this.sendEmailAndSmsAsync(notification, this.sendAgentCertificateIssuanceEmailAsync, this.sendAgentCertificateIssuanceSmsAsync);
	}

	private async Task sendAgentCertificateIssuanceEmailAsync(Notification notification)
	{
		var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
		var subject = this.localizer["AgentIssueCertificateSubject", order.Number!];
        
		var issueKey2 = order.GetIssueKey2(this.dataProtectionProvider);
		var content = this.mailFormatter.FormatAgentIssueCertificate(issueKey2, order);

		var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
		await this.emailSender.SendAsync(emailMessage);
        
        notification.EmailSentDate = timeProvider.Now;

        entitiesRepository.AddEvent(null, EventTypes.IssuanceAlertAgentEmailed, order, null, null);
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.AgentIssuanceEmail, + 1);
	}

	private async Task sendAgentCertificateIssuanceSmsAsync(Notification notification)
	{
		var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);

		if (!this.smsSender.CanSendTo(order.Holder.Phone))
		{
			return;
		}
		
		var issueKey2 = order.GetIssueKey2(this.dataProtectionProvider);
		var smsMessage = this.smsFormatter.FormatAgentIssueCertificate(issueKey2, order);

		await this.smsSender.SendAsync(order.Holder.Phone!, smsMessage);
        
        notification.SmsSentDate = timeProvider.Now;

        entitiesRepository.AddEvent(null, EventTypes.IssuanceAlertAgentSmsSent, order, null, null);
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.AgentIssuanceSms, + 1);
	}
	
	/// <summary>
	/// Unlike the other pairs, this pair's email and SMS helpers are public. Called directly, they
	/// bypass the wrapper's sent-date checks and its IsCompleted update.
	/// </summary>
	public Task SendEarlyIssueKey2AlertAsync(Notification notification)
	{
		return this.sendEmailAndSmsAsync(notification, this.SendEarlyIssueKey2EmailAsync, this.SendEarlyIssueKey2SmsAsync);
	}
	
	public async Task SendEarlyIssueKey2EmailAsync(Notification notification)
	{
		var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
		// The subject resource takes two arguments: a suffix chosen by whether issue key 1 is
		// disabled, then the order number.
		var subject = this.localizer["EarlyIssueKey2Subject", Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1), order.Number!];
        
		var issueKey2 = order.GetIssueKey2(this.dataProtectionProvider);
		var content = this.mailFormatter.FormatEarlyIssueKey2(issueKey2, order);

		var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
		await this.emailSender.SendAsync(emailMessage);
        
        notification.EmailSentDate = timeProvider.Now;

        entitiesRepository.AddEvent(null, EventTypes.EarlyIssueKey2AlertEmailed, order, null, null);
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.EarlyIssueKey2Email, + 1);
	}
	
	public async Task SendEarlyIssueKey2SmsAsync(Notification notification)
	{
		var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);

		if (!this.smsSender.CanSendTo(order.Holder.Phone))
		{
			return;
		}
		
		var issueKey2 = order.GetIssueKey2(this.dataProtectionProvider);
		var smsMessage = this.smsFormatter.FormatEarlyIssueKey2(issueKey2, order);

		await this.smsSender.SendAsync(order.Holder.Phone!, smsMessage);
        
        notification.SmsSentDate = timeProvider.Now;

        entitiesRepository.AddEvent(null, EventTypes.EarlyIssueKey2AlertSmsSent, order, null, null);
        
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.EarlyIssueKey2Sms, + 1);
	}

    public async Task SendVideoConferenceInviteAsync(Notification notification)
    {
        var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);

        // The access ticket is issued for the user-acceptance API path of the order's currently
        // active video conference. The join link therefore carries a ticket bound to exactly that
        // path.
        var urlPart = $"/api/orders/{order.Number}/video-conference/{order.GetActiveVideoConferenceNumber()}/user-acceptance";
        var tkt = this.accessTicketProvider.Issue(urlPart);
        var joinLink = Util.GetOrderVideoConferenceJoinLink(this.generalConfig.Value.GetSiteUri().ToString(), order, tkt);

        var subject = this.localizer["VideoConferenceInvite", order.Number!];
        var content = this.mailFormatter.FormatVideoConferenceInvite(order, joinLink);
        
        var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
        await this.emailSender.SendAsync(emailMessage);

        notification.EmailSentDate = this.timeProvider.Now;
        notification.IsCompleted = true;
        this.entitiesRepository.AddEvent(null, EventTypes.VideoConferenciaAlertaEnviado, order, null, null);
        this.orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.VideoConferenceInvite, + 1);
    }

    public async Task SendVideoIdentificationLinkAsync(Notification notification)
    {
        var order = await this.orderRepository.RequiredSelectByIdAsync(notification.OrderId!.Value);
        // A new issuer session is created for each email, and its second tuple item goes into the
        // identification link.
        var sessionInfo = this.apiSessionProvider.CreateIssuerSession(order);
        var link = Util.GetOrderVideoIdentificationLink(this.generalConfig.Value.GetSiteUri().ToString(), sessionInfo.Item2);

        var subject = this.localizer["VideoIdentificationSubject", order.Number!];
        var content = this.mailFormatter.FormatVideoIdentificationLink(order, link);
        
        var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
        await this.emailSender.SendAsync(emailMessage);
        
        notification.EmailSentDate = this.timeProvider.Now;
        notification.IsCompleted = true;
        this.entitiesRepository.AddEvent(null, EventTypes.VideoIdentificationAlertEmailed, order, null, null);
        this.orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.VideoIdentificationEmail, + 1);
    }

    /// <summary>
    /// Sends the code through the SMS provider's token API. The template holds a mask of 9s as long
    /// as the code: otpCode 123456 gives "{999999}" and the message "SiteName: {999999}" with the
    /// configured site name. Because otpCode is an int, a code like 012345 becomes 12345 and gets a
    /// five-digit mask.
    /// </summary>
    public async Task<(string, string)> SendOtpSmsAsync(Order order, int otpCode, OtpPurposes purpose)
    {
        var digits = otpCode.ToString().Length;
        var tokenMask = "{" + new string('9', digits) + "}";
        var message = generalConfig.Value.SiteName + ": " + tokenMask;

        string phoneNumber = "";
        // The primary phone is preferred, and the alternative is used only when the primary is not
        // a valid mobile number. With neither valid, an ApiException stops the send before any
        // event or transaction is recorded.
        if (Validations.IsMobilePhoneNumber(order.Holder.Phone))
        {
            phoneNumber = order.Holder.Phone;
        }
        else if (Validations.IsMobilePhoneNumber(order.Holder.AlternativePhone))
        {
            phoneNumber = order.Holder.AlternativePhone;
        }
        else
        {
            throw new ApiException(ErrorCodes.PhoneIsRequiredToSendOtp, "None of the holder phones is valid to SMS sending");
        }

        var smsTokenMessage = new Commons.SmsSender.SmsTokenMessage(phoneNumber, otpCode, message, "otp_message");
        var sendResult = await smsSender.SendTokenAsync(smsTokenMessage);
        
        entitiesRepository.AddEvent(
            null,
            EventTypes.OtpSmsSent,
            order,
            null,
            new EventData { OtpPurpose = purpose });

        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.OtpSmsSent, + 1);
        
        // Returns the provider's message id and the sender's name so the caller can store them
        // alongside the OTP.
        return (sendResult.MessageId, this.smsSender.Name);
    }

    public async Task<(string, string)> SendOtpEmailAsync(Order order, int otpCode, OtpPurposes purpose)
    {
        // Videoconference codes go out as an invitation with a join link; every other purpose gets
        // the plain OTP email.
        if (purpose == OtpPurposes.Videoconference)
        {
            return await sendVideoconferenceOtpEmailInviteAsync(order, otpCode);
        }
        else
        {
            return await sendOtpEmailAsync(order, otpCode, purpose);
        }
    }

    private async Task<(string, string)> sendOtpEmailAsync(Order order, int otpCode, OtpPurposes purpose)
    {
        var subject = this.localizer["OtpSubject", order.Number!];
        var content = this.mailFormatter.FormatOtp(order, otpCode);

        var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
        var sendResult = await this.emailSender.SendAsync(emailMessage);
        
        entitiesRepository.AddEvent(
            null,
            EventTypes.OtpEmailSent,
            order,
            null,
            new EventData { OtpPurpose = purpose });

        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.OtpEmailSent, + 1);
        
        return (sendResult.MessageId, this.emailSender.Name); 
    }

    private async Task<(string, string)> sendVideoconferenceOtpEmailInviteAsync(Order order, int otpCode)
    {
        // Both the session and the logged event use the Identification purpose, not the
        // Videoconference purpose the caller passed.
        var otpSession = this.apiSessionProvider.CreateOtpSession(order, OtpPurposes.Identification);
        var link = Util.GetOrderVideoconferenceOtpJoinLink(this.generalConfig.Value.GetSiteUri().ToString(), order, otpSession.Item2, true);

        var subject = this.localizer["VideoConferenceInvite", order.Number!];
        var content = this.mailFormatter.FormatVideoConferenceInviteOtp(order, link, otpCode);

        var emailMessage = new EmailMessage(order.Holder.EmailAddress, subject, content, true);
        var sendResult = await this.emailSender.SendAsync(emailMessage);

        entitiesRepository.AddEvent(
            null,
            EventTypes.OtpEmailSent,
            order,
            null,
            new EventData { OtpPurpose = OtpPurposes.Identification });

        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.OtpEmailSent, + 1);

        return (sendResult.MessageId, this.emailSender.Name);
    }

    /// <summary>
    /// Dispatches on delivery method; any value other than Email or Sms throws
    /// NotImplementedException.
    /// </summary>
    public async Task<(string, string)> SendOtpAsync(Order order, OtpPurposes purpose, OtpDeliveryMethods deliveryMethod, int otpCode)
    {
        switch (deliveryMethod)
        {
            case OtpDeliveryMethods.Email:
                return await this.SendOtpEmailAsync(order, otpCode, purpose);
            case OtpDeliveryMethods.Sms:
                return await this.SendOtpSmsAsync(order, otpCode, purpose);
            default:
                throw new NotImplementedException();
        }
    }
}
