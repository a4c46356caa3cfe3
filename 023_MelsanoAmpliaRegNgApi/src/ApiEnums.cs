/*
 * Enumerations shared by the API: photo submission failures, organization identifier format
 * options whose Description attributes hold double-braced token text, and order confirmation
 * filters.
 */
using System.ComponentModel;

namespace Melsano.AmpliaRegNg.Api
{
    public enum SubmitPhotoFailures
    {
        /// <summary>
        /// Values start at 1, so the default 0 names no failure.
        /// </summary>
        Unprocessable = 1,
        NotAvailable = 2,
        LowSimilarity = 3
    };

    public enum OrganizationIdentifierAutoFormatOptions
    {
        [Description("{{EVCountryCode}}")]
        EVCountryCode = 0,
        [Description("{{SerialNumber}}")]
        SerialNumber = 1,
    }
    public enum OrderConfirmationFilterTypes
    {
        ConfirmationQueue = 0,
        ImminentDeadline = 1,
        DeadlineExpired = 2,
    }
}
