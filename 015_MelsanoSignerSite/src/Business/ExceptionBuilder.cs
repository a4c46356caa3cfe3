/*
 * Turns error codes into ApiException instances whose description is the localized resource text
 * keyed by the code's enum name, optionally formatted with a details object; Assert throws one
 * when a condition is false, and FromGrantId maps two identity-service validation codes onto
 * user-facing codes.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Error;
using Microsoft.Extensions.Localization;
using System;

namespace Melsano.Signer.Site.Business;

public class ExceptionBuilder(IStringLocalizer<ErrorModelResource> errorLocalizer) {
    private readonly IStringLocalizer<ErrorModelResource> errorLocalizer = errorLocalizer;

    /// <summary>
    /// With no details the localized text is used unformatted; otherwise NameFormat is applied and
    /// the details object also travels on the exception, which has no inner exception.
    /// </summary>
    public ApiException Api(ErrorCodes code, object? details = null) {
        var description = errorLocalizer[code.ToString()].ToString();
        if (details != null) description = description.NameFormat(details);
        return new ApiException(code, description, details, null);
    }

    public ApiException Api(Exception ex, ErrorCodes code, object? details = null) {
        var description = errorLocalizer[code.ToString()].ToString();
        if (details != null) description = description.NameFormat(details);
        return new ApiException(code, description, details, ex);
    }

    /// <summary>
    /// Any other identity-service code becomes UnexpectedError carrying the service's own
    /// description, not a localized one.
    /// </summary>
    public ApiException FromGrantId(Grant.Id.Client.GrantIdApiException ex, Grant.Id.Api.Applications.ApplicationCreateUserRequest request) {
        return ex.Code switch {
            Grant.Id.Api.ErrorCode.Grant_Id_Apis_Identity_Validation_Exceptions_InvalidEmailException => Api(ex, ErrorCodes.InvalidUserEmail, new { Email = request.Email }),
            Grant.Id.Api.ErrorCode.Grant_Id_Apis_Identity_Validation_Exceptions_InvalidMobilePhone => Api(ex, ErrorCodes.InvalidUserPhone, new { Phone = request.Phone }),
            _ => new ApiException(ErrorCodes.UnexpectedError, ex.Description, null, ex)
        };
    }

    public void Assert(bool condition, ErrorCodes code, object? details = null) {
        if (!condition) {
            throw Api(code, details);
        }
    }
}
