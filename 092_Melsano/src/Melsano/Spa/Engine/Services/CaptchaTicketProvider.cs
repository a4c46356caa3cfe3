/*
 * Issues and checks captcha tickets that carry only an expiry time. The expiry's UTC ticks are
 * encrypted with ASP.NET Core Data Protection and encoded as base64url. Validation reverses these
 * steps and compares the result with the current time.
 */
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Services;

public class CaptchaTicketProvider : ICaptchaTicketProvider
{
    private readonly ILogger<CaptchaTicketProvider> logger;
    private readonly IOptions<GeneralConfig> generalConfig;

    IDataProtector dataProtector;

    public CaptchaTicketProvider(IDataProtectionProvider dataProtectionProvider, ILogger<CaptchaTicketProvider> logger, IOptions<GeneralConfig> generalConfig)
    {
        // The protector's purpose is the class's full name, so only a protector created with the
        // same purpose can unprotect these tickets.
        dataProtector = dataProtectionProvider.CreateProtector(typeof(CaptchaTicketProvider).FullName!);
        this.logger = logger;
        this.generalConfig = generalConfig;
    }


    public (string Ticket, DateTimeOffset IssueDate) Issue()
    {
        // The lifetime comes from configuration. For example, 300 seconds gives a ticket that
        // expires five minutes from now.
        return Issue(TimeSpan.FromSeconds(generalConfig.Value.CaptchaTicketDurationInSeconds));
    }


    /// <summary>
    /// The second element of the returned tuple is the expiry time, not the moment of issue.
    /// </summary>
    public (string Ticket, DateTimeOffset IssueDate) Issue(TimeSpan validityPeriod)
    {
        var expiry = DateTimeOffset.Now + validityPeriod;
        // The payload is just the 8 bytes of the expiry's UTC ticks.
        var bytes = BitConverter.GetBytes(expiry.UtcTicks);
        return (EngineUtil.ConvertToBase64UrlString(dataProtector.Protect(bytes)), expiry);
    }


    public bool Validate(string ticket)
    {
        try
        {
            var bytes = EngineUtil.ConvertFromBase64UrlString(ticket);
            // Unprotect throws on a tampered or foreign payload. The catch below turns that into
            // false.
            var ticks = BitConverter.ToInt64(dataProtector.Unprotect(bytes));
            var expiry = new DateTimeOffset(ticks, TimeSpan.Zero);
            // DateTimeOffset compares UTC instants, so the local offset of Now does not affect
            // this check.
            if (DateTimeOffset.Now > expiry)
            {
                logger.LogInformation($"Received expired captcha ticket: {ticket}");
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            logger.LogInformation(e, $"Received invalid captcha ticket: {ticket}");
            return false;
        }
    }
}
