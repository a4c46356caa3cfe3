using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Api.Configuration;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Amplia.Api;
using Melsano.Pki;

namespace Melsano.AmpliaRegNg.Site.Services.Flavours;

/// <summary>
/// The flavour-specific rules: identifiers, labels, states, contacts, holder files and the RAS
/// defaults.
/// </summary>
public interface IFlavourService
{
    Api.Flavours Flavour { get; }
    CertificateFormats DefaultCertificateFormat { get; }
    List<CertificateFormats> EnabledCertificateFormats { get; }
    Labels Labels { get; }
    Dictionary<string, StateModel> States { get; }

    void ValidateBaseRegistrationAgentRequest(
        BaseRegistrationAgentRequest request,
        BusinessService business);

    /// <summary>
    /// The path string is passed alongside the request it refers to.
    /// </summary>
    void ValidateAddressRequest(string pathToAddressRequest, AddressRequest request, BusinessService business);

    void FillBaseRegistrationAgent(
        RegistrationAgent agent,
        BaseRegistrationAgentRequest request);

    /// <summary>
    /// Both identifier checks return a bool. The request validators return void and take a
    /// BusinessService.
    /// </summary>
    bool ValidateIdentifier(string identifier);
    bool ValidateOrganizationIdentifier(string identifier);

    /// <summary>
    /// Returns CPF/CNPJ formatted string
    /// </summary>
    string GetIdentifierWithLabel(string identifier);

    /// <summary>
    /// The Holder File types shown on the default front end. This does not impose backend validations, just user visibility.
    /// </summary>
    /// <returns></returns>
    List<HolderFileTypes> GetEnabledHolderFileTypes();

    /// <summary>
    /// Impose validations for contact data supplied to the order (new or to update).
    /// </summary>
    void ValidateContacts(Order order, ContactData contact);

    /// <summary>
    /// Get default user id for Ascertia RAS.
    /// </summary>
    /// <returns></returns>
    string GetDefaultAdssUserId(Order order);

    /// <summary>
    /// Get default key id/alias for Ascertia RAS.
    /// </summary>
    /// <returns></returns>
    string GetDefaultAdssKeyId(Order order);

    /// <summary>
    /// Gets a list of allowed subtypes from HolderFileTypes
    /// only C_NIS_PIS_VALIDATION yet
    /// </summary>
    List<HolderFileSubtypes> GetAllowedSubtypes(string holderFileType);

    /// <summary>
    /// Gets a list of allowed document parts from HolderFileSubTypes
    /// only CNIS_PIS_DEFAULT yet
    /// </summary>
    List<DocumentParts> GetAllowedDocumentParts(HolderFileSubtypes subtype);


    /// <summary>
    /// Check if there are required HolderFileSubtypes in the list per HolderType
    /// The current required HolderFileSubtype is CNIS_PIS
    /// </summary>
    void ValidateRequiredHolderFileSubtypes(IEnumerable<(string type, HolderFileSubtypes? subtype, DocumentParts? part)> types, HolderType holderType);

    /// <summary>
    /// Get the verificationCode from Subject Alternative Names to use on FormatDetected
    /// </summary>
    /// <remarks>
    /// If the Jurisdition Code starts with 77.77 it's CPF otherwise it is under contract with CEI.
    /// Refer to documentation for more detail.
    /// </remarks>
    string GetCertificateIdentifier(PKCertificate pkCertificate);
}

/// <summary>
/// The IServiceProvider is passed on every call, so the caller chooses which provider, and
/// therefore which scope, resolves the flavour service.
/// </summary>
public interface IServiceResolver
{
    /// <summary>
    /// Get flavour service based on the configuration.
    /// </summary>
    IFlavourService GetFlavourService(IServiceProvider serviceProvider);
}
