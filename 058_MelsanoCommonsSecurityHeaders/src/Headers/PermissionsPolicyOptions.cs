/*
 * Holds one directive builder per browser feature plus an optional raw header string. The header
 * builder reads Directives, which lists all 26 builders in a fixed order, and HasValue reports
 * whether anything is configured. Strict is a preset that calls None on a subset of the builders
 * and returns this for chaining.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.SecurityHeaders.Headers;

public class PermissionsPolicyOptions : IHeaderOptions
{
    /// <summary>
    /// Raw header text. When it is non-blank, PermissionsPolicyHeader.Build uses it verbatim in
    /// place of every directive.
    /// </summary>
    internal string? CustomValue { get; set; }

    /// <summary>
    /// True as soon as a single directive reports a value or CustomValue is non-blank.
    /// </summary>
    public bool HasValue => Directives.Any(d => d.HasValue) || !string.IsNullOrWhiteSpace(CustomValue);

    /// <summary>
    /// Built anew on each read from the current property values, so replacing a settable directive
    /// property is reflected the next time the list is read. A new directive property also needs an
    /// entry here; otherwise it is never built and never counted by HasValue.
    /// </summary>
    internal List<PermissionsPolicyDirectiveBuilder> Directives =>
    [
        Accelerometer, AmbientLightSensor, Autoplay, Camera, DisplayCapture, EncryptedMedia, Fullscreen, Geolocation,
        Gyroscope, Hid, IdentityCredentialsGet, IdleDetection, LocalFonts, Magnetometer, Microphone, Midi, OtpCredentials,
        Payment, PKCredentialsCreate, PKCredentialsGet, ScreenWakeLock, Serial, StorageAccess,
        Usb, WebShare, WindowManagement
    ];

    /// <summary>
    /// Calls None on 20 directives. AmbientLightSensor, IdentityCredentialsGet, OtpCredentials,
    /// PKCredentialsCreate, StorageAccess and WindowManagement keep whatever they already had.
    /// </summary>
    public PermissionsPolicyOptions Strict()
    {
        Accelerometer.None();
        Autoplay.None();
        Camera.None();
        DisplayCapture.None();
        EncryptedMedia.None();
        Fullscreen.None();
        Geolocation.None();
        Gyroscope.None();
        Hid.None();
        IdleDetection.None();
        LocalFonts.None();
        Magnetometer.None();
        Microphone.None();
        Midi.None();
        Payment.None();
        PKCredentialsGet.None();
        ScreenWakeLock.None();
        Serial.None();
        Usb.None();
        WebShare.None();
        return this;
    }

    /// <summary>
    /// Each property is created once with the feature token it writes. Some have public setters, so
    /// a caller may swap in a different builder, and Directives picks it up.
    /// </summary>
    public PermissionsPolicyDirectiveBuilder Accelerometer { get; } = new PermissionsPolicyDirectiveBuilder("accelerometer");
    public PermissionsPolicyDirectiveBuilder AmbientLightSensor { get; } = new PermissionsPolicyDirectiveBuilder("ambient-light-sensor");
    public PermissionsPolicyDirectiveBuilder Autoplay { get; } = new PermissionsPolicyDirectiveBuilder("autoplay");
    public PermissionsPolicyDirectiveBuilder Camera { get; } = new PermissionsPolicyDirectiveBuilder("camera");
    public PermissionsPolicyDirectiveBuilder DisplayCapture { get; set; } = new PermissionsPolicyDirectiveBuilder("display-capture");
    public PermissionsPolicyDirectiveBuilder EncryptedMedia { get; } = new PermissionsPolicyDirectiveBuilder("encrypted-media");
    public PermissionsPolicyDirectiveBuilder Fullscreen { get; } = new PermissionsPolicyDirectiveBuilder("fullscreen");
    public PermissionsPolicyDirectiveBuilder Geolocation { get; } = new PermissionsPolicyDirectiveBuilder("geolocation");
    public PermissionsPolicyDirectiveBuilder Gyroscope { get; } = new PermissionsPolicyDirectiveBuilder("gyroscope");
    public PermissionsPolicyDirectiveBuilder Hid { get; set; } = new PermissionsPolicyDirectiveBuilder("hid");
    public PermissionsPolicyDirectiveBuilder IdentityCredentialsGet { get; set; } = new PermissionsPolicyDirectiveBuilder("identity-credentials-get");
    public PermissionsPolicyDirectiveBuilder IdleDetection { get; set; } = new PermissionsPolicyDirectiveBuilder("idle-detection");
    public PermissionsPolicyDirectiveBuilder LocalFonts { get; set; } = new PermissionsPolicyDirectiveBuilder("local-fonts");
    public PermissionsPolicyDirectiveBuilder Magnetometer { get; } = new PermissionsPolicyDirectiveBuilder("magnetometer");
    public PermissionsPolicyDirectiveBuilder Microphone { get; } = new PermissionsPolicyDirectiveBuilder("microphone");
    public PermissionsPolicyDirectiveBuilder Midi { get; } = new PermissionsPolicyDirectiveBuilder("midi");
    public PermissionsPolicyDirectiveBuilder OtpCredentials { get; set; } = new PermissionsPolicyDirectiveBuilder("otp-credentials");
    public PermissionsPolicyDirectiveBuilder Payment { get; } = new PermissionsPolicyDirectiveBuilder("payment");
    public PermissionsPolicyDirectiveBuilder PKCredentialsCreate { get; } = new PermissionsPolicyDirectiveBuilder("publickey-credentials-create");
    public PermissionsPolicyDirectiveBuilder PKCredentialsGet { get; } = new PermissionsPolicyDirectiveBuilder("publickey-credentials-get");
    public PermissionsPolicyDirectiveBuilder ScreenWakeLock { get; set; } = new PermissionsPolicyDirectiveBuilder("screen-wake-lock");
    public PermissionsPolicyDirectiveBuilder Serial { get; set; } = new PermissionsPolicyDirectiveBuilder("serial");
    public PermissionsPolicyDirectiveBuilder StorageAccess { get; set; } = new PermissionsPolicyDirectiveBuilder("storage-access");
    public PermissionsPolicyDirectiveBuilder Usb { get; } = new PermissionsPolicyDirectiveBuilder("usb");
    public PermissionsPolicyDirectiveBuilder WebShare { get; set; } = new PermissionsPolicyDirectiveBuilder("web-share");
    public PermissionsPolicyDirectiveBuilder WindowManagement { get; set; } = new PermissionsPolicyDirectiveBuilder("window-management");
}
