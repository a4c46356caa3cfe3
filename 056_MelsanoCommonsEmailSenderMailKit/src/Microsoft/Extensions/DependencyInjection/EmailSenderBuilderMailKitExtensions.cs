/*
 * Registers the MailKit sender with the email sender builder. It adds the optional options setup,
 * the singleton connection provider, the encoders, a delay provider, the hosted pool monitor and
 * the provider factory under the MailKit type.
 */
using Melsano.Commons.EmailSender;
using Melsano.Commons.EmailSender.MailKit;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection;

public static class EmailSenderBuilderMailKitExtensions
{
    public static IEmailSenderBuilder AddMailKit(
        this IEmailSenderBuilder builder,
        Action<MailKitEmailSenderOptions>? setupAction = null
    )
    {
        if (setupAction != null)
        {
            builder.Services.Configure(setupAction);
        }

        // A singleton is used so that the hosted monitor and the factory share one set of pools.
        // The TryAdd calls below leave in place any implementation that was registered earlier.
        builder.Services.AddSingleton<SmtpClientProvider>();
        builder.Services.TryAddSingleton<IMimeAddressEncoder, MimeAddressEncoder>();
        builder.Services.TryAddSingleton<IMimeMessageEncoder, MimeMessageEncoder>();
        builder.Services.TryAddSingleton<Melsano.Abstractions.IDelayProvider, SystemDelayProvider>();
        builder.Services.AddHostedService<SmtpClientProviderMonitor>();
        builder.Services.AddTransient<SmtpProtocolLogger>();
        builder.AddProviderFactory<MailKitEmailSenderOptions, MailKitEmailSenderProviderFactory>(
            MailKitEmailSenderProvider.ProviderType,
            true
        );

        return builder;
    }
}
