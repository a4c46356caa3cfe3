namespace Melsano.AmpliaRegNg.Api.Otps
{
    public enum SendOtpFailures
    {
        CoolingDown = 1,
        NoValidMobileNumbersAvailable,
        OrderNotEditable
    }

    /// <summary>
    /// OrderNotEditable is 4 here but 3 in SendOtpFailures.
    /// </summary>
    public enum ValidateOtpFailures
    {
        Invalid = 1,
        Wrong,
        Expired,
        OrderNotEditable
    }
}
