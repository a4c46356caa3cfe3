/*
 * Pre-validation link: the URL to open and the moment it expires.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PreValidationLinkResponse
    {
        public string Url { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
    }
}
