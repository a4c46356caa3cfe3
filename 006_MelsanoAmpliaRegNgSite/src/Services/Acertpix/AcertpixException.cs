/*
 * Exception for Acertpix failures. Its message can carry an "HTTP <code>: " prefix and can join a
 * list of service error messages.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Site.Services.Acertpix;

public class AcertpixException : Exception
{
    public AcertpixException(string message) : base(message)
    {
    }

    public AcertpixException(string message, int httpStatusCode) : base(formatMessage(message, httpStatusCode)) 
    { 
    }

    public AcertpixException(List<string> errors, int? httpStatusCode = null) : base(formatErrors(errors, httpStatusCode))
    {
    }

    private static string formatMessage(string message, int httpStatusCode)
    {
        return $"HTTP {httpStatusCode}: {message}";
    }

    /// <summary>
    /// With errors ["a", "b"] and code 400 this gives "HTTP 400: a; b". With a null or empty list
    /// and no code it gives an empty string.
    /// </summary>
    private static string formatErrors(List<string> errors, int? httpStatusCode)
    {
        var msg = "";

        if (httpStatusCode.HasValue)
        {
            msg += $"HTTP {httpStatusCode.Value}: ";
        }

        if (errors?.Count > 0)
        {
            msg += string.Join("; ", errors);
        }

        return msg;
    }
}
