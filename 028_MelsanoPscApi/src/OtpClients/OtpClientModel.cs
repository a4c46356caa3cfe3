/*
 * Describes an OTP client: id, seed, code length, interval and digest algorithm, with no units or
 * ranges enforced here.
 */
using System;

namespace Melsano.Psc.Api.OtpClients
{
    public class OtpClientModel
    {
        public Guid ClientId { get; set; }
        public string Seed { get; set; }
        public int Length { get; set; }
        public int Interval { get; set; }
        public DigestAlgorithms Algorithm { get; set; }
    }
}
