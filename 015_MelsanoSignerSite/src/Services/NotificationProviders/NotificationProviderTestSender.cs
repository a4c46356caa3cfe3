/*
 * Sends a one-off test e-mail or SMS using provider settings passed in by the caller rather than
 * read from the site's configuration. For each call it builds an in-memory configuration and a
 * private service container, registers the sender library for the chosen channel, and configures
 * it from that channel's section. It then sends a fixed message to the destination and disposes
 * the container.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Classes.Notifications;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.NotificationProviders;

public class NotificationProviderTestSender {
    public const string TestEmailSubject = "Signer - test e-mail";

    public const string TestEmailBody = "<p>This is a test message sent from the notification providers screen.</p>";

    public const string TestSmsBody = "Signer: this is a test message sent from the notification providers screen.";

    private ILoggerFactory loggerFactory;

    public NotificationProviderTestSender(ILoggerFactory loggerFactory) {
        this.loggerFactory = loggerFactory;
    }

    public async Task SendAsync(NotificationChannel channel, IReadOnlyDictionary<string, string> settings, string destination, CancellationToken ct = default(CancellationToken)) {
        // Setting keys follow configuration path syntax, so a key such as Section:Host lands under
        // that section.
        IConfigurationRoot configurationRoot = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        IConfigurationSection section = configurationRoot.GetSection(NotificationProviderCatalog.GetSection(channel));
        ServiceCollection services = new ServiceCollection();
        // The host's logger factory is shared, so logs from this short-lived container reach the
        // site's usual log output.
        services.AddSingleton(loggerFactory);
        // The open generic registration lets any library type that asks for ILogger<T> be
        // resolved.
        services.AddSingleton(typeof(ILogger<>), typeof(Logger<>));
        services.AddHttpClient();
        switch (channel) {
        case NotificationChannel.Email:
            services.AddEmailSender().AddAllProviders().Configure(section);
            await using (ServiceProvider provider = services.BuildServiceProvider()) {
                // The sender was configured under the default options name, so it is created by
                // that same name.
                using (IEmailSender emailSender = provider.GetRequiredService<IEmailSenderFactory>().CreateEmailSender(Options.DefaultName)) {
                    await emailSender.SendAsync(new EmailMessage(destination, "Signer - test e-mail", "<p>This is a test message sent from the notification providers screen.</p>", true), ct);
                    break;
                }
            }
        case NotificationChannel.Sms:
            services.AddSmsSender().AddStandardProviders().Configure(section);
            await using (ServiceProvider provider2 = services.BuildServiceProvider()) {
                using (ISmsSender smsSender = provider2.GetRequiredService<ISmsSenderFactory>().CreateSender(Options.DefaultName)) {
                    await smsSender.SendMessageAsync(new SmsMessage(destination, "Signer: this is a test message sent from the notification providers screen."), ct);
                }
            }
            break;
        default:
            // Any other channel is rejected before a container is built.
            throw new NotSupportedException($"Unsupported notification channel {channel}");
        }
    }
}
