/*
 * Sends one SMS through the configured sender to a number given on the command line. The text is
 * the second argument if present, or otherwise a timestamped default message.
 */
using Melsano.Commons.SmsSender;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;
using Melsano.Abstractions;

namespace Melsano.AmpliaRegNg.Site.Commands;

/// <summary>
/// Command to test the SMS configuration
/// </summary>
[Command("test-sms", "Tests the SMS configuration")]
public class TestSmsCommand : ICommand
{
    private readonly ISmsSender smsSender;
    private readonly ITimeProvider timeProvider;

    private const string TestMessageFormat = "This is a test message, sent on {0}";

    /// <summary>
    /// Creates a new instance of <see cref="TestSmsCommand"/>
    /// </summary>
    public TestSmsCommand(
        ISmsSender smsSender,
        ITimeProvider timeProvider)
    {
        this.smsSender = smsSender;
        this.timeProvider = timeProvider;
    }

    /// <inheritdoc />
    public async Task RunAsync(List<string> args)
    {
        if (!args.Any())
        {
            throw new ArgumentException("You must pass the destination number");
        }

        string to = args.First();

        // Without a second argument the message embeds the current UTC time, formatted by the
        // current culture, so each default test message differs.
        string message = args.Count > 1
            ? args[1]
            : string.Format(TestMessageFormat, timeProvider.Now.UtcDateTime);

        Console.WriteLine($"Sending SMS to '{to}':  '{message}' ...");

        // Errors from the sender propagate, so "SMS sent" is printed only after SendAsync
        // completes.
        await smsSender.SendAsync(to, message);

        Console.WriteLine("SMS sent");
    }
}
