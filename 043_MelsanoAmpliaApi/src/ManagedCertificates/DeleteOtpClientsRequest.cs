/*
 * Carries a list of OTP client Guids; no attribute requires the list.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    public class DeleteOtpClientsRequest
    {
        public List<Guid> OtpClientIds { get; set; }
    }
}
