/*
 * Turns a TooManyRequestsException thrown during an MVC action into an HTTP 429 response. The JSON
 * body carries the exception's default message. Any other exception is marked unhandled, so the
 * rest of the pipeline still sees it and deals with it.
 */
using Melsano.Signer.Api;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Net;

namespace Melsano.Signer.Site.Classes;

public class AppExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        switch (context.Exception)
        {
            case TooManyRequestsException _:
                context.Result = new ObjectResult(new TooManyRequestsModel())
                {
                    StatusCode = (int)HttpStatusCode.TooManyRequests
                };
                context.ExceptionHandled = true;
                break;

            default:
                // Setting false explicitly means this filter never swallows an exception it does
                // not recognise.
                context.ExceptionHandled = false;
                break;
        }
    }
}

class TooManyRequestsException : Exception
{
    public const string DefaultMessage = "Too many requests";

    public TooManyRequestsException()
        : base(DefaultMessage)
    {
    }
}

class TooManyRequestsModel
{
    /// <summary>
    /// Starts from the exception's constant, so the response body always matches the exception
    /// message without any extra setup.
    /// </summary>
    public string Message { get; set; } = TooManyRequestsException.DefaultMessage;
}
