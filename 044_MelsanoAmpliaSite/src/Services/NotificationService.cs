/*
 * Sends SMS messages and SMS tokens by trying the configured SMS senders in turn until one
 * succeeds. Sender names come from the named-service options, plus the default options name when
 * one is configured. Names with Enabled set to false are dropped, and the rest are ordered by
 * Priority. An optional rotation count moves leading senders to the end of that list before trying
 * them. A sender that cannot reach the number is skipped, and one that throws is logged and
 * recorded. When every sender fails, the public methods turn any error chain that contains
 * SmsBadNumberException into an ApiException with BadPhoneNumber.
 */
using Melsano.Commons.SmsSender;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Api;
using Microsoft.Extensions.Options;


namespace Melsano.Amplia.Site.Services;


public class NotificationService {

    private readonly ISmsSenderFactory smsSenderFactory;
    private readonly ILogger<NotificationService> logger;
    private readonly IOptionsSnapshot<AppSmsSenderOptions> appSmsOptionsAccessor;
    private readonly IOptions<SmsSenderServicesOptions> smsSenderServicesOptions;


    public NotificationService(ISmsSenderFactory smsSenderFactory, ILogger<NotificationService> logger,
            IOptionsSnapshot<AppSmsSenderOptions> appSmsOptionsAccessor, IOptions<SmsSenderServicesOptions> smsSenderServicesOptions) {
        this.smsSenderFactory = smsSenderFactory;
        this.logger = logger;
        this.appSmsOptionsAccessor = appSmsOptionsAccessor;
        this.smsSenderServicesOptions = smsSenderServicesOptions;
    }


    /// <summary>
    /// True as soon as one sender name survives the Enabled filter; it does not check whether that
    /// sender can reach any particular number.
    /// </summary>
    public bool IsSmsEnabled()
        => getSmsSenderNames().Any();


    /// <summary>
    /// rotateSendersTimes shifts which sender is tried first, which lets callers such as retries
    /// start from a different provider.
    /// </summary>
    public async Task SendSmsMessageAsync(SmsMessage smsMessage, int rotateSendersTimes = 0) {
        try {
            await iterateSmsSendersAsync(smsMessage.To,
                s => s.SendMessageAsync(smsMessage),
                SmsMessageType.Message, rotateSendersTimes);
        }
        catch (Exception ex) when (indicatesBadSmsNumber(ex)) {
            // The exception filter converts only failures whose chain holds SmsBadNumberException,
            // and the original is kept as the inner exception; every other exception propagates
            // unchanged.
            throw new ApiException(ErrorCodes.BadPhoneNumber, "Número de telefone celular inválido", ex);
        }
    }


    /// <summary>
    /// Unlike plain messages, tokens are not gated by CanSendMessages; only CanSendTo is checked
    /// for them.
    /// </summary>
    public async Task SendSmsTokenAsync(SmsTokenMessage smsTokenMessage, int rotateSendersTimes = 0) {
        try {
            await iterateSmsSendersAsync(smsTokenMessage.To,
                s => s.SendTokenAsync(smsTokenMessage),
                SmsMessageType.Token, rotateSendersTimes);
        }
        catch (Exception ex) when (indicatesBadSmsNumber(ex)) {
            throw new ApiException(ErrorCodes.BadPhoneNumber, "Número de telefone celular inválido", ex);
        }
    }


    /// <summary>
    /// Performs the rotation, the try-each-sender loop and the error aggregation shared by both
    /// public send methods; sendAsyncAction performs the actual send on the sender it is given.
    /// </summary>
    private async Task iterateSmsSendersAsync(string toNumber, Func<ISmsSender, Task> sendAsyncAction, SmsMessageType messageType, int rotateSendersTimes) {
        var senderNames = getSmsSenderNames();

        // An empty list throws here, before any sender is created.
        if (!senderNames.Any()) {
            throw new Exception("There are no SMS senders are configured");
        }

        // The modulo keeps the rotation below one full cycle: with senders [A,B,C] and
        // rotateSendersTimes 4, rotateTimes is 1 and the order becomes [B,C,A]. Zero or negative
        // values leave the order unchanged.
        int rotateTimes = rotateSendersTimes % senderNames.Count;
        while (rotateTimes-- > 0) {
            var name = senderNames[0];
            senderNames.RemoveAt(0);
            senderNames.Add(name);
        }

        var exceptions = new List<Exception>();

        foreach (var senderName in senderNames) {
            // The default options name is logged as "(default)" so that it stays readable in log
            // entries.
            string senderDisplayName = !string.IsNullOrEmpty(senderName) ? senderName : "(default)";

            try {
                // The using declaration disposes each sender at the end of its iteration,
                // including on continue and on return.
                using var smsSender = smsSenderFactory.CreateSender(senderName);
                // A skipped sender is only logged and is not counted as an error.
                if (!canUseSmsSender(smsSender, toNumber, messageType, out string? reason)) {
                    logger.LogInformation("Cannot send SMS {MessageType} to {ToNumber} using sender {SenderName} because {Reason}",
                        messageType, toNumber, senderDisplayName, reason);
                    continue;
                }

                await sendAsyncAction(smsSender);
                // The first successful send ends the method, and the remaining senders are never
                // created.
                return;  // success
            }
            catch (Exception ex) {
                // This catches failures from sender creation, from the capability check and from
                // the send itself, so the loop always moves on to the next sender.
                logger.LogWarning(EventIds.SmsSendError, ex,
                    "Error sending SMS {MessageType} to {ToNumber} using sender {SenderName}", messageType, toNumber, senderDisplayName);
                exceptions.Add(ex);
            }

        }

        // An empty error list here means every sender was skipped as unable to handle this number
        // or message type.
        if (!exceptions.Any()) {
            throw new Exception($"There are no configured SMS senders able to send a {messageType} to the number '{toNumber}'");
        }

        // A single failure is rethrown on its own; several are wrapped together, and
        // indicatesBadSmsNumber looks inside that wrapper.
        if (exceptions.Count == 1) {
            throw exceptions.First();
        } else {
            throw new AggregateException(exceptions);
        }
    }


    /// <summary>
    /// Reports the first failed condition through reason so the caller can log why the sender was
    /// skipped.
    /// </summary>
    private bool canUseSmsSender(ISmsSender sender, string toNumber, SmsMessageType messageType, out string? reason) {
        if (!sender.CanSendTo(toNumber)) {
            reason = "the sender does not support sending to the destination number";
            return false;
        }
        if (messageType == SmsMessageType.Message && !sender.CanSendMessages) {
            reason = "the sender does not support sending messages";
            return false;
        }
        reason = null;
        return true;
    }


    /// <summary>
    /// Gets the list of SMS services names, filtered by SmsSenderOptions.Enabled and sorted by
    /// SmsSenderOptions.Priority.
    /// </summary>
    private List<string> getSmsSenderNames() {
        // Copies the configured names into a new list, so the rotation in iterateSmsSendersAsync
        // never alters the options value.
        var names = new List<string>(smsSenderServicesOptions.Value.NamedServices);
        // The default name is appended last, and OrderBy is a stable sort, so on equal priority it
        // comes after the named services.
        if (smsSenderServicesOptions.Value.HasDefaultNamedService) { names.Add(Options.DefaultName); }  // This is the "empty" options name
        // Reads each name's options from the snapshot; a name listed twice makes ToDictionary
        // throw.
        var senderOptions = names.ToDictionary(n => n, appSmsOptionsAccessor.Get);

        // A missing Enabled counts as enabled, and a missing Priority sorts last through
        // Int32.MaxValue.
        return names.Where(n => senderOptions[n].Enabled ?? true)
                .OrderBy(n => senderOptions[n].Priority ?? Int32.MaxValue)
                .ToList();
    }


    /// <summary>
    /// Walks the exception tree recursively and returns true on the first SmsBadNumberException
    /// found.
    /// </summary>
    private bool indicatesBadSmsNumber(Exception exception) {
        if (exception is SmsBadNumberException) {
            return true;
        }

        // Since AWS uses asynchronous methods in IAmazonSimpleNotificationService,
        // so errors were grouped inside an 'AggregateException'.
        if (exception is AggregateException aggregateException) {
            return aggregateException.InnerExceptions.Any(indicatesBadSmsNumber);
        }

        // Otherwise follows the InnerException chain until it reaches null.
        return exception.InnerException != null && indicatesBadSmsNumber(exception.InnerException);
    }


    /// <summary>
    /// Only Message is checked against CanSendMessages in canUseSmsSender.
    /// </summary>
    private enum SmsMessageType {
        Message = 1,
        Token = 2
    }

}
