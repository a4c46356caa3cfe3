/*
 * Holds a captcha ticket with its expiry given both as an absolute time and as seconds remaining.
 */
using System;

namespace Melsano.Spa.Api 
{
    public class CaptchaTicketModel
    {
        public string Ticket { get; set; }
        public DateTimeOffset ExpirationDate { get; set; }
        public int SecondsToExpire { get; set; }
    }
}
