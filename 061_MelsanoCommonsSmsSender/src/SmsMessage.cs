namespace Melsano.Commons.SmsSender;

/// <summary>
/// A text message to one number in international form (e.g. "+5511987654321").
/// </summary>
public class SmsMessage
{
    public SmsMessage() { }

    public SmsMessage(string to, string body)
    {
        To = to;
        Body = body;
    }

    public string To { get; set; }
    public string Body { get; set; }

    /// <summary>
    /// Asks the gateway for its SMS pumping protection; null leaves the gateway's default.
    /// </summary>
    public bool? UsePumpingProtection { get; set; }
}

/// <summary>
/// A one-time password. Template is the message text around the token; TemplateName names a template
/// registered with the gateway (where it uses them).
/// </summary>
public class SmsTokenMessage
{
    public SmsTokenMessage() { }

    public SmsTokenMessage(string to, int token, string template, string templateName)
    {
        To = to;
        Token = token;
        Template = template;
        TemplateName = templateName;
    }

    public string To { get; set; }
    public int Token { get; set; }
    public string Template { get; set; }
    public string TemplateName { get; set; }

    /// <summary>
    /// Asks the gateway for its SMS pumping protection; null leaves the gateway's default.
    /// </summary>
    public bool? UsePumpingProtection { get; set; }
}

public class SmsSendResult
{
    public SmsSendResult(SmsSendType type, string messageId = null)
    {
        Type = type;
        MessageId = messageId;
    }

    /// <summary>
    /// How the message went out.
    /// </summary>
    public SmsSendType Type { get; }

    /// <summary>
    /// The id the gateway gave the message, where it gives one.
    /// </summary>
    public string MessageId { get; }
}
