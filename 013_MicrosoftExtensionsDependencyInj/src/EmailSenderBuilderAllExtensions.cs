/*
 * Calls the MailKit, SendGrid and AWS SES builder extensions in turn on one email sender builder.
 */
using Melsano.Commons.EmailSender;
using Melsano.Commons.EmailSender.AwsSes;
using Melsano.Commons.EmailSender.MailKit;
using Melsano.Commons.EmailSender.SendGrid;

namespace Microsoft.Extensions.DependencyInjection {
    public static class EmailSenderBuilderAllExtensions {

        public static IEmailSenderBuilder AddAllProviders(this IEmailSenderBuilder emailSenderBuilder)
        {
            emailSenderBuilder.AddMailKit();
            emailSenderBuilder.AddSendGrid();
            emailSenderBuilder.AddAwsSes();
            // Returning the same builder it was given lets callers chain further builder calls
            // after this one.
            return emailSenderBuilder;
        }

    }

}
