/*
 * Returns the access-validation handler registered under a validation-type key, throwing an API
 * error when no handler can be found.
 */
using System;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;

public class DocumentAccessValidationHandlerProvider(IServiceProvider serviceProvider, ExceptionBuilder exception)
{
    private readonly IServiceProvider serviceProvider = serviceProvider;
    private readonly ExceptionBuilder exceptionBuilder = exception;

    public IDocumentAccessValidationHandler GetHandler(DocumentAccessValidationType? type)
    {
        // A null type throws without details. A type with no keyed registration throws with the
        // type attached, so the caller can see which value was rejected.
        return type != null ?
            serviceProvider.GetKeyedService<IDocumentAccessValidationHandler>(type) ?? throw exceptionBuilder.Api(ErrorCodes.InvalidDocumentAccessValidationType, new { type }) :
            throw exceptionBuilder.Api(ErrorCodes.InvalidDocumentAccessValidationType);
    }
}
