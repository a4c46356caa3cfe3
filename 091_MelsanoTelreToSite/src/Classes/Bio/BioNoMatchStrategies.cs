namespace Melsano.TelreTo.Site.Classes.Bio;

/// <summary>
/// Per-subscription strategy for handling face matching <c>NoMatch</c> outcomes at authentication-completion time.
/// </summary>
public enum BioNoMatchStrategies {
    /// <summary>
    /// Default: the face matching <c>NoMatch</c> decision is final.
    /// </summary>
    FailAuthentication = 0,

    /// <summary>
    /// External verification: when the face matching <c>NoMatch</c>s, an external face identity verification is invoked,
    /// whose outcome overrides the original <c>NoMatch</c> decision.
    /// </summary>
    ExternalVerification = 1,

    /// <summary>
    /// Manual validation: when the face matching <c>NoMatch</c>s, the manual validation routine is invoked so a human analyst
    /// resolves the case.
    /// </summary>
    ManualValidation = 2,
}
