/*
 * Fakes an SMS gateway by logging each message or token as a warning and returning a random GUID
 * as the message id. SimulatorProviderFactory ignores the service name and the empty
 * SimulatorOptions and only supplies a logger, so the Simulator needs no configuration.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.SmsSender.Simulator;

/// <summary>
/// Has no settings; it exists so the Simulator can be registered like any other provider type.
/// </summary>
public class SimulatorOptions
{
}

/// <summary>
/// Sends nothing: logs each message as a warning, like the Simulator of Melsano.Commons.Sms.
/// </summary>
internal class SimulatorProvider : ISmsSenderProvider
{
    public const string ProviderType = "Simulator";

    private readonly ILogger<SimulatorProvider> logger;

    public SimulatorProvider(ILogger<SimulatorProvider> logger) => this.logger = logger;

    public string Type => ProviderType;
    public bool CanSendMessages => true;
    public bool CanSendTokens => true;
    public bool CanSendTo(string number) => true;

    public Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken)
    {
        logger.LogWarning("[SMS SIMULATION] Message delivery triggered to {Number}: \"{Message}\"", message.To, message.Body);
        // A new GUID is made on every call, so ids are unique but correspond to nothing outside
        // this process.
        return Task.FromResult(new SmsSendResult(SmsSendType.Message, Guid.NewGuid().ToString()));
    }

    /// <summary>
    /// Logs the text a token gateway sends: the template with the token in its placeholder.
    /// </summary>
    public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken)
    {
        // When digits is zero, the template is logged unchanged.
        var (placeholder, digits) = SmsSenderUtil.ExtractTemplateDetails(message.Template);
        // Otherwise the token is padded with leading zeros to digits characters: token 42 with
        // digits 6 gives 000042. A token longer than digits is left whole.
        var text = digits == 0 ? message.Template : message.Template.Replace(placeholder, message.Token.ToString().PadLeft(digits, '0'));
        logger.LogWarning("[SMS SIMULATION] Token delivery triggered to {Number}: \"{Message}\" (token {Token}, template {TemplateName})", message.To, text, message.Token, message.TemplateName);
        return Task.FromResult(new SmsSendResult(SmsSendType.Token, Guid.NewGuid().ToString()));
    }

    public void Dispose() { }
}

internal class SimulatorProviderFactory : ISmsSenderProviderFactory<SimulatorOptions>
{
    private readonly ILoggerFactory loggerFactory;

    public SimulatorProviderFactory(ILoggerFactory loggerFactory) => this.loggerFactory = loggerFactory;

    public ISmsSenderProvider CreateProvider(string name, SimulatorOptions options)
        => new SimulatorProvider(loggerFactory.CreateLogger<SimulatorProvider>());
}
