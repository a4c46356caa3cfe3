/*
 * Puts the site's BaseNotificationSender through its provider order with a minimal SMS sender. The
 * sender is handed a fixed list of provider names and creates one owned provider per name. Its
 * send call throws for the names it is told are failing and returns an id for the others. The test
 * follows one sender across three sends, because the resend depends on what the earlier send left
 * behind.
 */
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.NotificationSenders;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Notifications go through the channel's enabled providers in order until one succeeds; a
/// resend starts with the next provider; when all fail the attempts are kept.
/// </summary>
public class SiteNotificationSenderTests
{
    /// <summary>
    /// A provider that only carries its name; disposing it does nothing.
    /// </summary>
    private sealed class Provider(string name) : IDisposable
    {
        public string Name { get; } = name;
        public void Dispose() { }
    }

    /// <summary>
    /// The provider list is returned in the order given, whatever the lookup arguments are.
    /// </summary>
    private sealed class SmsSender(params string[] providers)
        : BaseNotificationSender<Provider>((_, _) => Task.FromResult(providers.ToList()), NullLogger.Instance, new TimeService(NullLogger<TimeService>.Instance), TimeSpan.FromSeconds(5))
    {
        protected override NotificationChannel Channel => NotificationChannel.Sms;
        /// <summary>
        /// The flag marks the created provider as owned by the sender.
        /// </summary>
        protected override (Provider sender, bool owned) CreateSender(string senderName) => (new Provider(senderName), true);

        public Task<IReadOnlyList<ProviderAttemptData>> SendAsync(bool isResend, params string[] failing)
            => IterateSendersAsync((p, _) => failing.Contains(p.Name) ? throw new InvalidOperationException(p.Name + " down") : Task.FromResult("id-" + p.Name), isResend, default);
    }

    [Fact]
    public async Task FailsOverToTheNextProviderAndRotatesOnResend()
    {
        using var sender = new SmsSender("zenvia", "twilio");

        // zenvia fails and twilio succeeds, so there are two attempts in list order: the first
        // with its error, the second with its message id.
        var attempts = await sender.SendAsync(isResend: false, "zenvia");
        Assert.Equal(["zenvia", "twilio"], attempts.Select(a => a.ProviderName));
        Assert.False(attempts[0].IsSuccess);
        Assert.Equal("zenvia down", attempts[0].ErrorMessage);
        Assert.Equal("id-twilio", attempts[1].MessageId);

        // On a resend the order starts at twilio, the second provider; twilio succeeds, so it is
        // the only attempt.
        var resent = Assert.Single(await sender.SendAsync(isResend: true));
        Assert.Equal("twilio", resent.ProviderName);

        // When every provider fails, the exception keeps both attempts and wraps the individual
        // errors in an AggregateException.
        var failure = await Assert.ThrowsAsync<NotificationDeliveryException>(() => sender.SendAsync(false, "zenvia", "twilio"));
        Assert.Equal(2, failure.Attempts.Count);
        Assert.IsType<AggregateException>(failure.InnerException);
    }
}
