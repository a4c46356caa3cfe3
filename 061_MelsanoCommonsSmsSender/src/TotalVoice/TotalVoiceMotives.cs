namespace Melsano.Commons.SmsSender.TotalVoice;

/// <summary>
/// The values follow the gateway's numeric codes and are parsed from responses, so they must not be
/// renumbered.
/// </summary>
public enum TotalVoiceMotives : int
{
    /// <summary>
    /// Success
    /// </summary>
    Ok = (0),

    /// <summary>
    /// line capacity exceeded
    /// </summary>
    Forbidden = (8),

    /// <summary>
    /// Insufficient balance to perform the operation
    /// </summary>
    InsufficientFunds = (9),

    /// <summary>
    /// One or more required fields or parameters were not informed or are not valid
    /// </summary>
    RequiredFieldsMissing = (10),

    /// <summary>
    /// Invalid request. Verify that you are using the API correctly
    /// </summary>
    NotAcceptable = (11),

    /// <summary>
    /// Numbers for the codes below this one come from the gateway, so changing a value breaks the
    /// mapping of responses.
    /// </summary>
    DuplicateKeyException = (20),

    NotImplemented = (30),

    AuthenticationError = (40),

    InternalServerError = (50),

    NotFound = (60),

    NoCallRecording = (70),

    CallNotActive = (80),

    PathNotFound = (90),

    BadRequest = (100),
}
