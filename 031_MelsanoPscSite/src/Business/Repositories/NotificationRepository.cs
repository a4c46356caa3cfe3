/*
 * Creates and stores Notification entities for email and push delivery, and loads a single
 * notification by id. The PIN/PUK card path builds a localized subject and an HTML body for one
 * user and saves at once. The push path asks CertificateRepository for the devices paired with a
 * certificate, adds one entity per device that has a cloud messaging token, and saves only when
 * asked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Microsoft.Extensions.Localization;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Notifications;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Psc.Site.Business.Repositories;

public class NotificationRepository
{
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;
	private readonly CertificateRepository certificateRepository;
	private readonly MailFormatter mailFormatter;
	private readonly IStringLocalizer<MailFormatter> mailFormatterLocalizer;

    public NotificationRepository(AppDbContext dbContext, ExceptionBuilder exception, CertificateRepository certificateRepository,
    	MailFormatter mailFormatter, IStringLocalizer<MailFormatter> mailFormatterLocalizer)
    {
        this.dbContext = dbContext;
        this.exception = exception;
        this.certificateRepository = certificateRepository;
        this.mailFormatter = mailFormatter;
        this.mailFormatterLocalizer = mailFormatterLocalizer;
    }

    public async Task<Notification> CreatePinPukCardNotificationAsync(User user, Certificate certificate,
    		PinPukCardData cardData, bool isNewVersion)
    {
    	var now = DateTimeOffset.Now;
    	// The new-version subject formats only the order number. The change subject also receives
    	// the current time as its second argument, so the same now value appears in the subject
    	// and in CreationDate.
    	var subject = isNewVersion ?
    		string.Format(mailFormatterLocalizer["PinPukCardNewSubject"], cardData.FormattedOrderNumber) : 
    		string.Format(mailFormatterLocalizer["PinPukCardChangeSubject"], cardData.FormattedOrderNumber, now);

    	var notification = new Notification() {
    		CertificateId = certificate.Id,
    		UserId = user.Id,
    		RecipientType = RecipientTypes.PscUser,
    		Recipient = user.EmailAddress,
    		Type = NotificationTypes.PinPukCard,
    		Subject = subject,
    		Content = mailFormatter.FormatPinPukCardNotification(cardData.FormattedOrderNumber),
    		IsContentHtml = true,
    		CreationDate = now,
		};
		dbContext.Notifications.Add(notification);

		// Saves immediately, so the returned notification is already persisted when the caller
		// gets it.
		await dbContext.SaveChangesAsync();
		return notification;
    }

	/// <summary>
	/// With saveChanges false the entities are only added to the context, so the caller can persist
	/// them together with its own changes in one SaveChangesAsync.
	/// </summary>
	public async Task<List<Notification>> CreatePushNotificationsAsync(CertificateNotification certificateNotification, bool saveChanges = true)
    {
		var devices = await certificateRepository.SelectCertificatePairedDevicesAsync(certificateNotification.CertificateId);
		var notifications = new List<Notification>();

		foreach (var device in devices) {
			// Devices without a token are skipped. A certificate with three paired devices, one
			// lacking a token, yields two notifications; no qualifying device yields an empty
			// list.
			if (!string.IsNullOrEmpty(device.Device.CloudMessagingToken)) {
				// The recipient is the device id as a string, not an address, and EntityId ties
				// each entry back to the certificate notification that caused it.
				var notification = new Notification() {
					CertificateId = certificateNotification.CertificateId,
					UserId = device.Device.UserId,
					RecipientType = RecipientTypes.PscMobileDevice,
					Recipient = device.Device.Id.ToString(),
					Type = NotificationTypes.Push,
					Subject = certificateNotification.Name,
					Content = certificateNotification.Details,
		    		IsContentHtml = false,
					EntityId = certificateNotification.Id,
				};
				dbContext.Notifications.Add(notification);
				notifications.Add(notification);
			}
		}

		if (saveChanges)
		{
			await dbContext.SaveChangesAsync();	
		}

		return notifications;
	}

	public async Task<Notification> SelectByIdRequiredAsync(Guid id)
    {
        var notification = await dbContext.Notifications
            .AsQueryable()
            .FirstOrDefaultAsync(n => n.Id == id);

        // A missing id becomes an API error with NotificationNotFound instead of a null result.
        if (notification == null)
            throw exception.Api(ErrorCodes.NotificationNotFound);

        return notification;
    }
	
}
