/*
 * Answers two calls under api/file-validation, and each first resolves the caller's subscription
 * from the request context. GET reports that subscription's acceptable file-name patterns and
 * whether remote validation is switched on. POST hands the file description and the same
 * subscription to the validation service.
 */
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.FileValidation;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

[Route("api/file-validation")]
[ApiController]
public class FileValidationController : ControllerBase
{
    private readonly RequestContext requestContext;
    private readonly FileValidationService fileValidationService;

    /// <summary>
    /// Create an instance of the controller
    /// </summary>
    public FileValidationController(RequestContext requestContext, FileValidationService fileValidationService)
    {
        this.requestContext = requestContext;
        this.fileValidationService = fileValidationService;
    }

    /// <summary>
    /// Gets the options about file validation.
    /// </summary>
    [HttpGet]
    public async Task<FileValidationOptions> GetOptions()
    {
        var subscription = await requestContext.GetSubscriptionAsync();

        return new FileValidationOptions {
            AcceptablePatterns = subscription.AcceptableFileNamePatterns,
            RemoteValidationEnabled = subscription.IsFileValidationApiEnabled,
        };
    }

    /// <summary>
    /// Validates a file
    /// </summary>
    [HttpPost]
    public async Task<ValidateFileResponse> ValidateFile(FileDescription file)
    {
        var subscription = await requestContext.GetSubscriptionAsync();

        // The service's response is passed through as is; the controller adds no checks of its own
        // beyond resolving the subscription.
        var response = await fileValidationService.ValidateFileAsync(file, subscription);

        return response;
    }
}
