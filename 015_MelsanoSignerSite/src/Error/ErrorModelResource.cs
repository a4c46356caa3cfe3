namespace Melsano.Signer.Site.Error;

/// <summary>
/// Resource type of the error localizer; its members name the keys callers look up.
/// </summary>
public class ErrorModelResource
{
    public ErrorModelResource()
    {

    }

    public static string PrinterFriendlyType => nameof(PrinterFriendlyType);

    public static string ValidationStampType => nameof(ValidationStampType);
}
