/*
 * Carries one OtpDate as a DateTimeOffset, keeping its offset.
 */
using System;

namespace Melsano.Psc.Api.OtpClients
{
    public class OtpClientDateModel
    {
        public DateTimeOffset OtpDate { get; set; }
    }
}
