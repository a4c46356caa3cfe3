/*
 * Names numeric result codes as an internal enum, with gaps between values. Zero is the default,
 * so an unset field of this type reads as Ok.
 */
namespace Melsano.Commons.Sms.Providers
{
    internal enum TotalVoiceMotives
    {
        Ok = 0,
        Forbidden = 8,
        InsufficientFunds = 9,
        RequiredFieldsMissing = 10,
        NotAcceptable = 11,
        DuplicateKeyException = 20,
        NotImplemented = 30,
        AuthenticationError = 40,
        InternalServerError = 50,
        NotFound = 60,
        NoCallRecording = 70,
        CallNotActive = 80,
        PathNotFound = 90,
        BadRequest = 100
    }
}
