using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Api.Notifications;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Psc.Site.Services.TicketProviders;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.IO;

namespace Melsano.Psc.Site.Controllers;

/// <summary>
/// Operations for notifications.
/// </summary>
[Route("api/notifications")]
[ApiController]
public class NotificationsController : BusinessController
{
    private readonly ModelConverter mc;
    private readonly ExceptionBuilder exception;

    private readonly NotificationService notificationService;
    private readonly PdfService pdfService;
    private readonly CertificateRepository certificateRepository;
    private readonly IAmpliaCertificateManagementService certificateManagementService;
    private readonly HumanUserValidator humanUserValidator;
    private readonly PinPukCardTicketProvider pinPukCardTicketProvider;

    /// <summary>
    /// Constructor with injection.
    /// </summary>
    public NotificationsController(ModelConverter mc, ExceptionBuilder exception,
        BusinessService businessService, NotificationService notificationService,
        PdfService pdfService, CertificateRepository certificateRepository,
        IAmpliaCertificateManagementService certificateManagementService,
        HumanUserValidator humanUserValidator, PinPukCardTicketProvider pinPukCardTicketProvider)
        : base(businessService)
    {
        this.mc = mc;
        this.exception = exception;
        this.notificationService = notificationService;
        this.pdfService = pdfService;
        this.certificateRepository = certificateRepository;
        this.certificateManagementService = certificateManagementService;
        this.humanUserValidator = humanUserValidator;
        this.pinPukCardTicketProvider = pinPukCardTicketProvider;
    }

    /// <summary>
    /// Handles the creation and sending of a PIN and PUK report card.
    /// </summary>
    /// <param name="data">Data used to create the report card.</param>
    /// <returns>The notification sent.</returns>
    /// <response code="200">Action completed without errors.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [HttpPost("pin-puk-card")]
    public async Task<PinPukCardNotificationModel> SendPinPukCard(PinPukCardNotificationData data)
    {
        // Runs before the user and device check, the certificate lookup and the PDF generation.
        await humanUserValidator.EnsureAsync(Request);
        (User user, _) = await BusinessService.CheckUserDeviceAsync(Request);

        // Only the digits of the formatted order number are used for the lookup, so "12.345-6" and
        // "123456" match the same certificate.
        Certificate certificate = await certificateRepository.SelectByOrderNumberRequiredAsync(
            data.CardData.FormattedOrderNumber.RemoveNonDigits());
        ManagedCertificate managedCertificate = await certificateManagementService.GetAsync(
            certificate.ManagedCertificateId);

        using var cardContent = new MemoryStream();
        await pdfService.GeneratePinPukCardAsync(cardContent, data.CardData, managedCertificate.Certificate);
        // Rewound because the generator writes up to the end and the notification handler reads
        // from this same stream. ToArray below copies the whole buffer whatever the position is.
        cardContent.Position = 0;

        // Null means no sending was attempted. It is kept apart from the true or false result of a
        // real send. The ticket is still created either way.
        bool? emailSentTo = data.DoNotSend ? null : await notificationService.HandlePinPukCardNotificationAsync(
            user, certificate, data.CardData, data.IsNewVersion, cardContent);
        // The ticket carries the card data, so the anonymous GET endpoint can rebuild the same PDF
        // without the caller's session.
        string ticket = pinPukCardTicketProvider.Create(data.CardData);

        return mc.ToModel(cardContent.ToArray(), emailSentTo, ticket);
    }

    /// <summary>
    /// Retrieves a PIN and PUK report card as a file.
    /// </summary>
    /// <param name="ticket">A ticket that confirms the user identity.</param>
    /// <returns>A PDF file.</returns>
    /// <response code="200">Action completed without errors.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [AllowAnonymous]
    [HttpGet("pin-puk-card")]
    public async Task<IActionResult> GetPinPukCardFile(string ticket)
    {
        // This endpoint is anonymous, so the validated ticket is the only source of the card data.
        // Nothing from the request except the ticket is used.
        Api.Notifications.PinPukCardData cardData = pinPukCardTicketProvider.Validate(ticket);
        Certificate certificate = await certificateRepository.SelectByOrderNumberRequiredAsync(
            cardData.FormattedOrderNumber.RemoveNonDigits());
        ManagedCertificate managedCertificate = await certificateManagementService.GetAsync(
            certificate.ManagedCertificateId);

        // Not disposed here: the file result writes it after the action returns, then disposes it.
        var cardContent = new MemoryStream();
        await pdfService.GeneratePinPukCardAsync(cardContent, cardData, managedCertificate.Certificate);
        // Rewound so the response body starts at the first byte of the PDF.
        cardContent.Position = 0;
        return File(cardContent, "application/pdf", notificationService.GetPinPukCardFileName(cardData));
    }
}
