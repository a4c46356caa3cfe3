/*
 * Takes diagnostic data from the mobile app without a user login and stores it in blob storage
 * under a newly generated code, which it returns. The app check token is verified first, then the
 * diagnostic code in the body, and only after both does anything get written.
 */
using Melsano.Psc.Api.MobileDiagnostics;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Psc.Site.Controllers;

[ApiController]
[Route("api/mobile-diagnostics")]
public class MobileDiagnosticsController : BusinessController
{
  private readonly ExceptionBuilder exception;
  private readonly AppCheckService appCheckService;
  private readonly BlobStorage blobStorage;
  private readonly SecretService secretService;

  public MobileDiagnosticsController(
    ExceptionBuilder exception,
    BusinessService businessService,
    AppCheckService appCheckService,
    BlobStorage blobStorage,
    SecretService secretService) : base(businessService)
  {
    this.exception = exception;
    this.blobStorage = blobStorage;
    this.secretService = secretService;
    this.appCheckService = appCheckService;
  }

  [HttpPost]
  [AllowAnonymous]
  public async Task<string> SaveDiagnosticData(MobileDiagnosticData data)
  {
    await appCheckService.EnsureValidAppCheckTokenAsync(Request);
    await secretService.EnsureValidMobileDiagnosticCodeAsync(data.Code);

    // The generated code is both the blob name and the value returned, so it is the only handle
    // the caller gets for the stored data.
    string code = Utils.GetCodeString(3);
    await blobStorage.PutAsync(BlobStorageFolders.MobileDiagnostics, code, data.DiagnosticData);
    return code;
  }

}
