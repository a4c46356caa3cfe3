namespace Melsano.Signer.Api.Settings;

/// <summary>
/// All application settings sent to clients. Each section is a reference type and may be null when
/// it is not populated, so check every section before reading it. JSON keys follow the property
/// names, not the type names, so ReceiptConfig and IdentifierScopeConfig keep those keys even
/// though their types are named differently. The public-area download flags appear both in
/// AppGeneralConfig and in DocumentDownloadConfig under the same names. The two copies are
/// independent values, so a change to one is not reflected in the other. GeneralSettings and
/// AppGeneralConfig are separate sections: the first uses nullable flags, while the second uses
/// plain ones that default to false.
/// </summary>
public class AppConfigurationModel
{
    /// <summary>
    /// General configurations of the application.
    /// </summary>
    public GeneralSettings GeneralSettings { get; set; }

    /// <summary>
    /// Rules for general features from application.
    /// </summary>
    public AppGeneralConfigModel AppGeneralConfig { get; set; }

    /// <summary>
    /// Rules for document types from application.
    /// </summary>
    public DocumentTypesConfigModel DocumentTypesConfig { get; set; }

    /// <summary>
    /// Rules for eletronic signatures from application.
    /// </summary>
    public ElectronicSignatureConfigModel ElectronicSignatureConfig { get; set; }

    /// <summary>
    /// Rules for digital signatures from application.
    /// </summary>
    public DigitalSignatureConfigModel DigitalSignatureConfig { get; set; }

    /// <summary>
    /// Visual representation for signatures from application.
    /// </summary>
    public VisualRepresentationConfigModel VisualRepresentationConfig { get; set; }

    /// <summary>
    /// Rules for hsm service from application.
    /// </summary>
    public HsmConfigModel HsmConfig { get; set; }

    /// <summary>
    /// Rules for tsp service from application.
    /// </summary>
    public TspConfigModel TspConfig { get; set; }
    
    /// <summary>
    /// Rules for csc service from application.
    /// </summary>
    public CscConfigModel CscConfig { get; set; }

    /// <summary>
    /// Rules for cloudhub service from application.
    /// </summary>
    public CloudhubConfigModel CloudhubConfig { get; set; }

    /// <summary>
    /// Rules for notarize service from application.
    /// </summary>
    public NotarizeConfigModel NotarizeConfig { get; set; }

    /// <summary>
    /// Rules for amplia service from application.
    /// </summary>
    public AmpliaConfigModel AmpliaConfig { get; set; }
    
    /// <summary>
    /// Rules for scanner service from application.
    /// </summary>
    public ScannerOptionsModel ScannerOptions { get; set; }

    /// <summary>
    /// Rules for chat service from application.
    /// </summary>
    public SupportChatConfigModel SupportChatConfig { get; set; }

    /// <summary>
    /// Rules for validation stamp service from application.
    /// </summary>
    public ValidationStampConfigModel ValidationStampConfig { get; set; }

    /// <summary>
    /// Rules for payment gateway service from application.
    /// </summary>
    public PaymentGatewayConfigModel PaymentGatewayConfig { get; set; }

    /// <summary>
    /// Rules for payments on iugu gateway service from application.
    /// </summary>
    public IuguConfigModel IuguConfig { get; set; }

    /// <summary>
    /// Rules for invoice receipt service from application.
    /// </summary>
    public InvoiceReceiptConfigModel ReceiptConfig { get; set; }

    /// <summary>
    /// Rules for envelopes from application.
    /// </summary>
    public EnvelopesConfigModel EnvelopesConfig { get; set; }

    /// <summary>
    /// Rules for batches from application.
    /// </summary>
    public BatchesConfigModel BatchesConfig { get; set; }

    /// <summary>
    /// Rules for printer friendly from application.
    /// </summary>
    public PrinterFriendlyConfigModel PrinterFriendlyConfig { get; set; }

    /// <summary>
    /// Color theme of the application.
    /// </summary>
    public ThemeConfigModel ThemeConfig { get; set; }

    /// <summary>
    /// Rules for billing from application.
    /// </summary>
    public BillingConfigModel BillingConfig { get; set; }

    /// <summary>
    /// Rules for document reminders from application.
    /// </summary>
    public ReminderConfigModel ReminderConfig { get; set; }

    /// <summary>
    /// Rules for Google Tag Manager integration from application.
    /// </summary>
    public GoogleTagManagerConfigModel GoogleTagManagerConfig { get; set; }

    /// <summary>
    /// Rules for access control of new accounts creation.
    /// </summary>
    public AccessControlConfigModel AccessControlConfig { get; set; }

    /// <summary>
    /// Rules for timestamper integration.
    /// </summary>
    public TimestamperConfigModel TimestamperConfig { get; set; }

    /// <summary>
    /// Rules for cloud signature session (modal asking for consent and password) configuration
    /// </summary>
    public CloudSignatureSessionConfigModel CloudSignatureSessionConfig { get; set; }

    /// <summary>
    /// Rules for signature type choice configuration
    /// </summary>
    public SignatureTypesConfigModel SignatureTypesConfig { get; set; }

    /// <summary>
    /// Rules for datetime representation in the platform
    /// </summary>
    public DateTimeConfigModel DateTimeConfig { get; set; }

    /// <summary>
    /// Rules for document link sent by WhatsApp
    /// </summary>
    public WhatsappConfigModel WhatsappConfig { get; set; }

    /// <summary>
    /// Document access validation covers three things: whether it is on, whether every access is
    /// checked, and the default validation type.
    /// </summary>
    public DocumentAccessValidationConfigModel DocumentAccessValidationConfig { get; set; }

    /// <summary>
    /// Rules for the TELRIVIK Trust Service - it includes flows for certificates counting documents for document awareness information
    /// </summary>
    public TelrivikConfigModel TelrivikConfig { get; set; }

    /// <summary>
    /// Rules for the identifiers accepted when creating users through API
    /// </summary>
    public IdentifierScopeModel IdentifierScopeConfig { get; set; }

    /// <summary>
    /// Rules for the Contact feature.
    /// </summary>
    public ContactConfigModel ContactConfig { get; set; }

    /// <summary>
    /// Rules for the Advanced Search feature.
    /// </summary>
    public AdvancedSearchConfigModel AdvancedSearchConfig { get; set; }

    /// <summary>
    /// Indicates whether the PDF conversion is enabled.
    /// </summary>
    public PdfConfigModel PdfConfig { get; set; }

    /// <summary>
    /// Settings for document downloading methods in public area.
    /// </summary>
    public DocumentDownloadConfigModel DocumentDownloadConfig { get; set; }

    /// <summary>
    /// Settings for legal pages, cookie consent and tracking exclusions.
    /// </summary>
    public LegalConfigModel LegalConfig { get; set; }

    /// <summary>
    /// Plain text with no format checked here; it is null when not filled.
    /// </summary>
    public string ProductVersion { get; set; }

    /// <summary>
    /// Settings for the social name feature.
    /// </summary>
    public SocialNameConfigModel SocialNameConfig { get; set; }

    /// <summary>
    /// Rules for the centralized link feature.
    /// </summary>
    public CentralizedLinkConfigModel CentralizedLinkConfig { get; set; }
}
