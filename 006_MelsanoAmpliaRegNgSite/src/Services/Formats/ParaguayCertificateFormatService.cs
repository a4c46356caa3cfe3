/*
 * Implements the Paraguay certificate format on top of the typed base service. It checks holder
 * data, copies fields between the stored ParaguayHolder and the API parameter shapes, and builds
 * the PKI certificate parameters from an order. States come from ParaguayFlavourService, so
 * address state codes are checked against that list. The checks gather every missing field as a
 * model error before a single EnsureValidModel call. IsOrganizational, driven by the certificate's
 * PKI type, decides whether an organization name is required.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Flavours.Paraguay;

namespace Melsano.AmpliaRegNg.Site.Services.Formats;

/// <summary>
/// Paraguay certificate format, written from its callers after the Cabo Verde one: holder checks,
/// copies between the stored holder and the API shapes, and the certificate parameters.
/// </summary>
public class ParaguayCertificateFormatService : TypedCertificateFormatService<ParaguayOrder, ParaguayHolder, ParaguayOrderParameters, ParaguayHolderParameters, ParaguayOrderCreateParameters, ParaguayUpdateHolderParameters, ParaguayCertificateType, CreatePreApprovedOrderParaguayParameters>
{
    /// <summary>
    /// Source of the state list; it is held only to read States.
    /// </summary>
    private readonly ParaguayFlavourService paraguayFlavourService;

    public ParaguayCertificateFormatService(ParaguayFlavourService paraguayFlavourService)
    {
        this.paraguayFlavourService = paraguayFlavourService;
    }

    /// <summary>
    /// The security level of a key medium: 1 for software keys (A1), 2 for keys on a device.
    /// </summary>
    public static int GetSecurityLevel(KeyMediaTypes keyMediaType) => keyMediaType == KeyMediaTypes.A1 ? 1 : 2;

    /// <summary>
    /// Read through to the flavour service on every access.
    /// </summary>
    public override Dictionary<string, StateModel> States => paraguayFlavourService.States;

    /// <summary>
    /// The new order's holder carries only the identification and its type. Type and context are
    /// not read, and names and organization fields stay unset here.
    /// </summary>
    protected override Task<ParaguayOrder> CreateOrderAsync(ParaguayOrderCreateParameters parameters, ParaguayCertificateType type, OrderCreationContext context = null)
    {
        return Task.FromResult(new ParaguayOrder
        {
            Holder = new ParaguayHolder
            {
                Identification = parameters.HolderIdentification,
                IdentificationType = parameters.HolderIdentificationType
            }
        });
    }

    /// <summary>
    /// Only null or empty count as missing, so a value made of spaces passes. The field name goes
    /// into both the error key and the message, for example "The Surnames is required".
    /// </summary>
    private void fieldIsRequired(BusinessService business, string field, string value)
    {
        if (string.IsNullOrEmpty(value))
            business.AddModelError(field, $"The {field} is required");
    }

    protected override void ValidateHolderParameters(ParaguayOrder order, ParaguayUpdateHolderParameters parameters, BusinessService business)
    {
        // All checks run before EnsureValidModel, so a request missing both names reports both
        // errors at once.
        fieldIsRequired(business, "GivenNames", parameters.GivenNames);
        fieldIsRequired(business, "Surnames", parameters.Surnames);
        // Organizational means any PKI type other than FirmaFisica; see IsOrganizational.
        if (IsOrganizational(order))
            fieldIsRequired(business, "OrganizationName", parameters.OrganizationName);
        // An absent or empty state code is accepted; only a present one must be a key of States.
        if (!string.IsNullOrEmpty(parameters.Address?.StateCode) && !States.ContainsKey(parameters.Address.StateCode))
            business.AddModelError("Address.StateCode", $"Invalid state: '{parameters.Address.StateCode}'");
        business.EnsureValidModel();
    }

    protected override void UpdateHolderParameters(ParaguayHolder holder, ParaguayUpdateHolderParameters parameters)
    {
        // Each field is overwritten, nulls included, so a request without an address clears
        // street, number, city, state and country. Identification and its type are never changed
        // here.
        holder.Gender = parameters.Gender;
        holder.GivenNames = parameters.GivenNames;
        holder.Surnames = parameters.Surnames;
        // Birth date is the one field kept when the request leaves it out.
        if (parameters.BirthDate.HasValue)
            holder.BirthDate = parameters.BirthDate.Value;
        holder.Street = parameters.Address?.Street;
        holder.AddressNumber = parameters.Address?.Number;
        holder.City = parameters.Address?.City;
        holder.StateCode = parameters.Address?.StateCode;
        holder.Country = parameters.Address?.Country;
        holder.OrganizationName = parameters.OrganizationName;
        holder.OrganizationUnit = parameters.OrganizationUnit;
        holder.Application = parameters.Application;
        holder.OrganizationTitle = parameters.OrganizationTitle;
        // The API calls it OrganizationRuc, while the holder stores it as OrganizationIdentifier.
        holder.OrganizationIdentifier = parameters.OrganizationRuc;
    }

    protected override ParaguayOrderParameters GetOrderParameters(ParaguayOrder order)
    {
        // Paraguay orders have no order-level parameters, so an empty object is returned.
        return new ParaguayOrderParameters();
    }

    protected override ParaguayHolderParameters GetHolderParameters(ParaguayHolder holder)
    {
        // The reverse of UpdateHolderParameters, except that birth date and address are not
        // returned.
        return new ParaguayHolderParameters
        {
            Identification = holder.Identification,
            IdentificationType = holder.IdentificationType,
            GivenNames = holder.GivenNames,
            Surnames = holder.Surnames,
            OrganizationName = holder.OrganizationName,
            OrganizationUnit = holder.OrganizationUnit,
            Application = holder.Application,
            OrganizationTitle = holder.OrganizationTitle,
            OrganizationRuc = holder.OrganizationIdentifier,
            Gender = holder.Gender
        };
    }

    protected override Task<CertificateParameters> GetOrderCertificateParametersAsync(ParaguayOrder order)
    {
        // Text fields are trimmed, with null kept as null. The document type is converted by its
        // numeric value, so ParaguayDocumentTypes and PkiParaguayDocumentTypes must keep the same
        // number for each kind. The e-mail comes from the untyped order.Holder rather than
        // TypedHolder.
        return Task.FromResult<CertificateParameters>(new PkiParaguayCertificateParameters
        {
            Type = order.TypedCertificateType.ParaguayType,
            GivenNames = order.TypedHolder.GivenNames?.Trim(),
            Surnames = order.TypedHolder.Surnames?.Trim(),
            DocumentType = (PkiParaguayDocumentTypes)(int)order.TypedHolder.IdentificationType,
            DocumentNumber = order.TypedHolder.Identification?.Trim(),
            Organization = order.TypedHolder.OrganizationName?.Trim(),
            OrganizationalUnit = order.TypedHolder.OrganizationUnit?.Trim(),
            Application = order.TypedHolder.Application?.Trim(),
            EmailAddress = order.Holder.EmailAddress?.Trim()
        });
    }

    public override List<NameValue> GetHolderInfo(ParaguayOrder order)
    {
        // Name falls back to "" when null, and the document row shows Identifier.
        return new List<NameValue>
        {
            new NameValue("Nombre", order.TypedHolder.Name ?? ""),
            new NameValue("Documento", order.TypedHolder.Identifier),
        };
    }

    public override List<List<NameValue>> GetDocumentHolderInfo(ParaguayOrder order)
    {
        // One single-entry list per row. Only Name has a "" fallback, so the other values may be
        // null.
        return new List<List<NameValue>>
        {
            new List<NameValue>{ new NameValue("Nombre", order.TypedHolder.Name ?? "") },
            new List<NameValue>{ new NameValue("Documento", order.TypedHolder.Identification) },
            new List<NameValue>{ new NameValue("Organización", order.TypedHolder.OrganizationName) },
            new List<NameValue>{ new NameValue("Unidad de la Organización", order.TypedHolder.OrganizationUnit) },
            new List<NameValue>{ new NameValue("Cargo", order.TypedHolder.OrganizationTitle) },
            new List<NameValue>{ new NameValue("RUC", order.TypedHolder.OrganizationIdentifier) }
        };
    }

    /// <summary>
    /// A passport holder with identification "X123" shows "Pasaporte: X123"; any other document
    /// type shows "Cédula de Identidad: X123".
    /// </summary>
    public override string GetHolderIdentifierWithLabel(ParaguayOrder order) => $"{GetSubjectIdentifierLabel(order)}: {order.TypedHolder.Identification}";

    public override void ReuseHolderParameters(ParaguayHolder holder, ParaguayHolder reusedHolder)
    {
        // Copies gender, names and organization data from the earlier holder. Identification,
        // birth date and address are left as they were.
        holder.Gender = reusedHolder.Gender;
        holder.GivenNames = reusedHolder.GivenNames;
        holder.Surnames = reusedHolder.Surnames;
        holder.OrganizationName = reusedHolder.OrganizationName;
        holder.OrganizationUnit = reusedHolder.OrganizationUnit;
        holder.Application = reusedHolder.Application;
        holder.OrganizationTitle = reusedHolder.OrganizationTitle;
        holder.OrganizationIdentifier = reusedHolder.OrganizationIdentifier;
    }

    /// <summary>
    /// The certificate type's own name, not its PKI type.
    /// </summary>
    public override string GetCertificateTypeDenominator(ParaguayOrder order) => order.Type.Name;

    public override Entities.Order CreatePreApprovedOrder(ParaguayCertificateType certificateType, CreatePreApprovedOrderParaguayParameters request, BusinessService business)
    {
        // Only identification and both names are required here, and, as in
        // ValidateHolderParameters, all errors are gathered before EnsureValidModel.
        fieldIsRequired(business, "Identification", request.Identification);
        fieldIsRequired(business, "GivenNames", request.GivenNames);
        fieldIsRequired(business, "Surnames", request.Surnames);
        business.EnsureValidModel();

        // The pre-approved holder gets identification, its type, names, organization name and
        // unit. Title, RUC and application stay unset.
        return new ParaguayOrder
        {
            Holder = new ParaguayHolder
            {
                Identification = request.Identification,
                IdentificationType = request.IdentificationType,
                GivenNames = request.GivenNames,
                Surnames = request.Surnames,
                OrganizationName = request.OrganizationName,
                OrganizationUnit = request.OrganizationUnit
            }
        };
    }

    public override void UpdateCertificateType(ParaguayCertificateType certificateType, CertificateTypeBaseRequest request)
    {
        // Missing Paraguay parameters raise an ApiException with CertificateTypeParametersRequired
        // rather than a model error.
        if (request.ParaguayParameters == null)
            throw new ApiException(ErrorCodes.CertificateTypeParametersRequired, "ParaguayParameters is required");

        certificateType.ParaguayType = request.ParaguayParameters.Type;
    }

    /// <summary>
    /// Only FirmaFisica counts as personal. Every other PKI type is organizational and so requires
    /// OrganizationName.
    /// </summary>
    protected override bool IsOrganizational(ParaguayOrder order) => order.TypedCertificateType.ParaguayType != PkiParaguayCertificateTypes.FirmaFisica;

    /// <summary>
    /// Pasaporte only for passports; every other document type is labelled "Cédula de Identidad".
    /// </summary>
    public override string GetSubjectIdentifierLabel(ParaguayOrder order) => order.TypedHolder.IdentificationType == ParaguayDocumentTypes.Pasaporte ? "Pasaporte" : "Cédula de Identidad";

    public override string GetSubjectIdentifier(ParaguayOrder order) => order.TypedHolder.Identification;
}
