namespace Melsano.Spa.Engine.Services;

/// <summary>
/// The outcome of verifying a captcha response with the provider.
/// </summary>
public record CaptchaResult(bool Success, DateTimeOffset ChallengeTimestamp, string? Hostname, string[]? ErrorCodes);
