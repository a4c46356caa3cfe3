namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Visual representation (signature marks) settings.
    /// </summary>
    public class VisualRepresentationConfigModel
    {
        public bool Enabled { get; set; }
        public bool SignaturePositioningRequired { get; set; }
        public bool SignaturePositioningEnabledByDefault { get; set; }
        public double SignatureWidthCentimetersOnA4 { get; set; }
        public double SignatureHeightCentimetersOnA4 { get; set; }
        public double SignatureInitialsWidthCentimetersOnA4 { get; set; }
        public double SignatureInitialsHeightCentimetersOnA4 { get; set; }
        public double AuthenticationStampWidthCentimetersOnA4 { get; set; }
        public double AuthenticationStampHeightCentimetersOnA4 { get; set; }
        public bool DisableAutomaticSignaturePositioning { get; set; }
        public bool EnableSignaturePositionConfirmation { get; set; }
    }
}
