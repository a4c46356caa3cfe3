/*
 * Runs certificate issuance in three calls. StartIssue trades an order number and issue secrets
 * for a session string. GenerateKey uses that session with a PIN and PUK to create the key and
 * store the agreement to sign. CompleteIssue confirms with an OTP and records the certificate
 * against the user and device. The later two calls read the session back through
 * CertificateIssueSessionService and save any change they make to it. Stored agreements are
 * fetched through a separate endpoint that needs an access ticket.
 */
using Grant.Id.Api.Models;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Api.CertificateIssue;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Site.Controllers;

[ApiController]
[Route("api/issues")]
public class IssuesController : BusinessController
{
  private readonly ModelConverter mc;
  private readonly ExceptionBuilder exception;
  private readonly AppCheckService appCheckService;
  private readonly DeviceService deviceService;
  private readonly IssueService issueService;
  private readonly CertificateIssueSessionService certificateIssueSessionService;
  private readonly HumanUserValidator humanUserValidator;
  private readonly UserService userService;
  private readonly IOptions<IssueConfig> issueConfig;
  private readonly IOptions<GeneralConfig> generalConfig;
  private readonly BlobStorage blobStorage;
  private readonly IAccessTicketProvider accessTicketProvider;

  public IssuesController(
    ModelConverter mc,
    ExceptionBuilder exception,
    BusinessService businessService,
    AppCheckService appCheckService,
    DeviceService deviceService,
    IssueService issueService,
    CertificateIssueSessionService certificateIssueSessionService,
    HumanUserValidator humanUserValidator,
    UserService userService,
    IOptions<IssueConfig> issueConfig,
    IOptions<GeneralConfig> generalConfig,
    BlobStorage blobStorage,
    IAccessTicketProvider accessTicketProvider) : base(businessService)
  {
    this.mc = mc;
    this.exception = exception;
    this.appCheckService = appCheckService;
    this.deviceService = deviceService;
    this.issueService = issueService;
    this.certificateIssueSessionService = certificateIssueSessionService;
    this.humanUserValidator = humanUserValidator;
    this.userService = userService;
    this.issueConfig = issueConfig;
    this.generalConfig = generalConfig;
    this.blobStorage = blobStorage;
    this.accessTicketProvider = accessTicketProvider;
  }

  [HttpPost]
  [AllowAnonymous]
  public async Task<StartCertificateIssueModel> StartIssue(StartCertificateIssueData data)
  {
    // This endpoint is anonymous, so the human check is the only gate before the issue service is
    // called.
    await humanUserValidator.EnsureAsync(Request);

    StartIssueResult res = await issueService.StartIssueAsync(data.OrderNumber, data.IssueSecret, data.AdditionalIssueSecret);
    string orderNumber;
    // With the flag on, the client gets a random string as long as the real order number. For
    // example, an 8-character order number yields 8 random characters. StartIssueAsync above still
    // received the real one.
    if (issueConfig.Value.UseRandomlyGeneratedOrderNumber)
      orderNumber = Utils.GetRandomNumbersString(data.OrderNumber.Length);
    else
      orderNumber = data.OrderNumber;

    // The session stores the order number that is returned to the client, which may be the random
    // one, together with the subject email from the issue service.
    string certificateIssueSession = await certificateIssueSessionService.CreateAsync(res.Session, orderNumber, res.SubjectEmailAddress);

    // Takes the two-letter language of the current thread's culture, so en-US gives "en".
    string locale = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

    // When no user is found for the subject email, user is null and subject is passed as null.
    UserModel? user = await userService.GetGrantIdUserAsync(res.SubjectEmailAddress);

    return mc.ToModel(
      certificateIssueSession,
      res,
      orderNumber,
      locale,
      subject: user?.Id);
  }

  [HttpPost("key-generation")]
  public async Task<GenerateCertificateKeyModel> GenerateKey(GenerateCertificateKeyData data)
  {
    await humanUserValidator.EnsureAsync(Request);

    // Unlike the device endpoints, this passes false, and the result is discarded; the call is
    // used only for its check.
    await BusinessService.CheckUserDeviceAsync(Request, false);

    (CertificateIssueSessionData sessionData, ManagedCertificateIssueSession ampliaSession)
      = await certificateIssueSessionService.GetAsync(data.CertificateIssueSession);

    GenerateKeyResult2 res = await issueService.TryGenerateKeyAsync(ampliaSession, data.Pin, data.Puk);

    // Save agreement data
    Guid agreementBlobId = Guid.NewGuid();
    // A fresh GUID names the agreement blob, and that same GUID becomes the id in the download
    // path below.
    await blobStorage.PutAsync(BlobStorageFolders.AgreementsToSign, agreementBlobId, res.Agreement.Content);

    Uri siteUri = generalConfig.Value.GetSiteUri();
    // The link joins the configured site URI with an access-ticket download path. The content type
    // travels in the query string so that GetToSignAgreement can serve the bytes with it.
    Uri agreementUri = new Uri(siteUri, accessTicketProvider.GetDownloadLink(
      $"/api/issues/to-sign-agreements/{agreementBlobId}",
      new QueryString().Add("contentType", res.Agreement.ContentType)));

    // The changed Amplia session is saved back so that CompleteIssue reads its post-key-generation
    // state, and its JSON string is also returned.
    string ampliaSessionJsonString = await certificateIssueSessionService.UpdateAmpliaSessionAsync(sessionData, ampliaSession);
    return mc.ToModel(
      res,
      ampliaSessionJsonString,
      agreementUri.AbsoluteUri);
  }

  /// <summary>
  /// Needs an access ticket, not a signed-in user. contentType binds from the query string that
  /// GenerateKey put in the link.
  /// </summary>
  [AuthorizeByAccessTicket]
  [HttpGet("to-sign-agreements/{blobId}")]
  public async Task<IActionResult> GetToSignAgreement(Guid blobId, string contentType)
  {
    byte[] actToSignContent = await blobStorage.GetAsync(BlobStorageFolders.AgreementsToSign, blobId);
    return File(actToSignContent, contentType);
  }

  [HttpPost("completion")]
  public async Task<CompleteCertificateIssueModel> CompleteIssue(CompleteCertificateIssueData data)
  {
    await humanUserValidator.EnsureAsync(Request);

    (User user, Device device) = await BusinessService.CheckUserDeviceAsync(Request, false);

    (CertificateIssueSessionData sessionData, ManagedCertificateIssueSession ampliaSession)
      = await certificateIssueSessionService.GetAsync(data.CertificateIssueSession);

    // Only the PIN is used here, wrapped by PinOrPuk.FromPin, together with the OTP client id and
    // the OTP.
    CompleteIssueResult res = await issueService.TryCompleteIssueAsync(ampliaSession, data.OtpClientId, data.Otp, PinOrPuk.FromPin(data.Pin));

    // Records the issued certificate for this user, device and OTP client, and yields the pending
    // signature that becomes the response.
    PendingSignature pendingSignature = await issueService.AddIssuedCertificateAsync(
      res, sessionData, user, device, data.OtpClientId);

    // The session data is deleted only after the certificate is recorded. If an earlier step
    // throws, this line is not reached and the data remains.
    await certificateIssueSessionService.DeleteSessionDataAsync(sessionData);

    return mc.ToCompleteCertificateIssueModel(pendingSignature);
  }
}
