/*
 * Validates and builds Cabo Verde certificate orders for three subtypes: singular, singular with
 * citizen card, and empresarial (business). The subtype on the certificate type decides which
 * identifiers are needed at creation and which holder fields are required at update or
 * pre-approval. Holder data moves from request parameters into the holder entity, back out to
 * parameter objects, and finally into trimmed issuing parameters. Validation records every missing
 * field through the business service and then calls EnsureValidModel once, so all missing fields
 * are reported together. State lookups are delegated to the Cabo Verde flavour service.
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
using Melsano.AmpliaRegNg.Site.Services.Flavours.CaboVerde;

namespace Melsano.AmpliaRegNg.Site.Services.Formats;

public class CaboVerdeCertificateFormatService : TypedCertificateFormatService<CaboVerdeOrder, CaboVerdeHolder, CaboVerdeOrderParameters, CaboVerdeHolderParameters, CaboVerdeOrderCreateParameters, CaboVerdeUpdateHolderParameters, CaboVerdeCertificateType, CreatePreApprovedOrderCaboVerdeParameters>
{
    private readonly CaboVerdeFlavourService caboVerdeFlavourService;

    public CaboVerdeCertificateFormatService(CaboVerdeFlavourService caboVerdeFlavourService)
    {
        this.caboVerdeFlavourService = caboVerdeFlavourService;
    }

    public override Dictionary<string, StateModel> States => caboVerdeFlavourService.States;

    /// <summary>
    /// Creation asks only for the subtype's key identifier. Both singular subtypes need just the
    /// Nif here, and empresarial needs Identification plus its country code. The new holder carries
    /// only those values, and any unrecognised subtype throws NotImplementedException.
    /// </summary>
    protected override Task<CaboVerdeOrder> CreateOrderAsync(CaboVerdeOrderCreateParameters parameters, CaboVerdeCertificateType type, OrderCreationContext context = null)
    {
        switch (type.CaboVerdeType)
        {
            case PkiCaboVerdeCertificateTypes.CaboVerdeSingular:
            case PkiCaboVerdeCertificateTypes.CaboVerdeSingularCitizenCard:
                if (string.IsNullOrEmpty(parameters.Nif))
                    throw new ApiException(ErrorCodes.CaboVerdeNifParameterRequired, "Nif is required");

                return Task.FromResult(new CaboVerdeOrder
                {
                    Holder = new CaboVerdeHolder
                    {
                        Nif = parameters.Nif
                    }
                });
            case PkiCaboVerdeCertificateTypes.CaboVerdeEmpresarial:
                if (string.IsNullOrEmpty(parameters.Identification))
                    throw new ApiException(ErrorCodes.CaboVerdeIdentificationParameterRequired, "Identification is required");
                if (string.IsNullOrEmpty(parameters.IdentificationCountryCode))
                    throw new ApiException(ErrorCodes.CaboVerdeIdentificationCountryCodeParameterRequired, "Identification country code is required");

                return Task.FromResult(new CaboVerdeOrder
                {
                    Holder = new CaboVerdeHolder
                    {
                        Identification = parameters.Identification,
                        IdentificationCountryCode = parameters.IdentificationCountryCode
                    }
                });
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Null and empty count as missing, but a whitespace-only value passes. This only records an
    /// error and does not throw, so callers must run EnsureValidModel after the last check.
    /// </summary>
    private void fieldIsRequired(BusinessService business, string field, string value)
    {
        if (string.IsNullOrEmpty(value))
            business.AddModelError(field, $"The {field} is required");
    }

    /// <summary>
    /// The required fields depend on the order's subtype. Plain singular additionally needs
    /// Identification and its country code, which citizen-card singular does not. For example, an
    /// empresarial order with an empty Organization and an empty OrganizationTradeName records two
    /// errors before the exception is raised.
    /// </summary>
    protected override void ValidateHolderParameters(CaboVerdeOrder order, CaboVerdeUpdateHolderParameters parameters, BusinessService business)
    {
        switch (order.TypedCertificateType.CaboVerdeType)
        {
            case PkiCaboVerdeCertificateTypes.CaboVerdeSingularCitizenCard:
                fieldIsRequired(business, "GivenNames", parameters.GivenNames);
                fieldIsRequired(business, "Surnames", parameters.Surnames);
                fieldIsRequired(business, "Nif", parameters.Nif);
                break;

            case PkiCaboVerdeCertificateTypes.CaboVerdeSingular:
                fieldIsRequired(business, "GivenNames", parameters.GivenNames);
                fieldIsRequired(business, "Surnames", parameters.Surnames);
                fieldIsRequired(business, "Identification", parameters.Identification);
                fieldIsRequired(business, "IdentificationCountryCode", parameters.IdentificationCountryCode);
                fieldIsRequired(business, "Nif", parameters.Nif);
                break;

            case PkiCaboVerdeCertificateTypes.CaboVerdeEmpresarial:
                fieldIsRequired(business, "Organization", parameters.Organization);
                fieldIsRequired(business, "Identification", parameters.Identification);
                fieldIsRequired(business, "IdentificationCountryCode", parameters.IdentificationCountryCode);
                fieldIsRequired(business, "OrganizationTradeName", parameters.OrganizationTradeName);
                break;
            // An unknown subtype throws here before any field errors are raised.
            default: throw new NotSupportedException();
        }

        // This runs only after every check for the subtype, so one failure reports all missing
        // fields at once.
        business.EnsureValidModel();
    }

    /// <summary>
    /// Every field is overwritten, including with null, whatever the subtype. A field the subtype
    /// does not require is therefore cleared if the request omits it. The parameter named
    /// Organization is stored as OrganizationName.
    /// </summary>
    protected override void UpdateHolderParameters(CaboVerdeHolder holder, CaboVerdeUpdateHolderParameters parameters)
    {
        holder.Nif = parameters.Nif;
        holder.GivenNames = parameters.GivenNames;
        holder.Surnames = parameters.Surnames;
        holder.OrganizationTradeName = parameters.OrganizationTradeName;
        holder.Identification = parameters.Identification;
        holder.IdentificationCountryCode = parameters.IdentificationCountryCode;
        holder.Title = parameters.Title;
        holder.OrganizationUnit = parameters.OrganizationUnit;
        holder.OrganizationName = parameters.Organization;
        holder.BirthCountryCode = parameters.BirthCountryCode;
        holder.State = parameters.State;
        holder.Locality = parameters.Locality;
    }

    /// <summary>
    /// This format has no order-level parameters, so an empty object is returned.
    /// </summary>
    protected override CaboVerdeOrderParameters GetOrderParameters(CaboVerdeOrder order)
    {
        return new CaboVerdeOrderParameters();
    }

    /// <summary>
    /// This is the reverse of UpdateHolderParameters, and OrganizationName is exposed again as
    /// Organization.
    /// </summary>
    protected override CaboVerdeHolderParameters GetHolderParameters(CaboVerdeHolder holder)
    {
        return new CaboVerdeHolderParameters
        {
            Nif = holder.Nif,
            GivenNames = holder.GivenNames,
            Surnames = holder.Surnames,
            OrganizationTradeName = holder.OrganizationTradeName,
            Identification = holder.Identification,
            IdentificationCountryCode = holder.IdentificationCountryCode,
            Title = holder.Title,
            OrganizationUnit = holder.OrganizationUnit,
            Organization = holder.OrganizationName,
            BirthCountryCode = holder.BirthCountryCode,
            State = holder.State,
            Locality = holder.Locality
        };
    }

    /// <summary>
    /// Each string is trimmed with a null-conditional, so null stays null rather than becoming
    /// empty. The holder's BirthCountryCode becomes CountryCode and State becomes StateName. The
    /// subtype, the electronic-invoice flag and the custom denominator come from the certificate
    /// type. The email is read from order.Holder, not TypedHolder.
    /// </summary>
    protected override Task<CertificateParameters> GetOrderCertificateParametersAsync(CaboVerdeOrder order)
    {
        return Task.FromResult<CertificateParameters>(new PkiCaboVerdeCertificateParameters
        {
            Nif = order.TypedHolder.Nif?.Trim(),
            GivenNames = order.TypedHolder.GivenNames?.Trim(),
            Surnames = order.TypedHolder.Surnames?.Trim(),
            OrganizationTradeName = order.TypedHolder.OrganizationTradeName?.Trim(),
            Identification = order.TypedHolder.Identification?.Trim(),
            IdentificationCountryCode = order.TypedHolder.IdentificationCountryCode?.Trim(),
            Title = order.TypedHolder.Title?.Trim(),
            OrganizationalUnit = order.TypedHolder.OrganizationUnit?.Trim(),
            Organization = order.TypedHolder.OrganizationName?.Trim(),
            CountryCode = order.TypedHolder.BirthCountryCode?.Trim(),
            StateName = order.TypedHolder.State?.Trim(),
            Locality = order.TypedHolder.Locality?.Trim(),
            Type = order.TypedCertificateType.CaboVerdeType,
            IsFaturaEletronica = order.TypedCertificateType.IsFaturaEletronica,
            EmailAddress = order.Holder.EmailAddress?.Trim(),
            CustomTypeDenominator = order.TypedCertificateType.CustomTypeDenominator?.Trim()
        });
    }

    /// <summary>
    /// A null Name is shown as an empty string, while Nif is passed through even when null.
    /// </summary>
    public override List<NameValue> GetHolderInfo(CaboVerdeOrder order)
    {
        return new List<NameValue>
        {
            new NameValue("Nome", order.TypedHolder.Name ?? ""),
            new NameValue("NIF", order.TypedHolder.Nif),
        };
    }

    /// <summary>
    /// Each label and value pair is wrapped in its own one-item list. The labels are Portuguese,
    /// matching the rest of the holder display.
    /// </summary>
    public override List<List<NameValue>> GetDocumentHolderInfo(CaboVerdeOrder order)
    {
        return new List<List<NameValue>>
        {
            new List<NameValue>{ new NameValue("Nome", order.TypedHolder.Name ?? "") },
            new List<NameValue>{ new NameValue("NIF", order.TypedHolder.Nif) },
            new List<NameValue>{ new NameValue("Código do País da Identificação", order.TypedHolder.IdentificationCountryCode) },
            new List<NameValue>{ new NameValue("Identificação", order.TypedHolder.Identification) },
            new List<NameValue>{ new NameValue("Código do País de Nacionalidade", order.TypedHolder.BirthCountryCode) },
            new List<NameValue>{ new NameValue("Estado", order.TypedHolder.State) },
            new List<NameValue>{ new NameValue("Localidade", order.TypedHolder.Locality) },
            new List<NameValue>{ new NameValue("Título", order.TypedHolder.Title) },
            new List<NameValue>{ new NameValue("Organização", order.TypedHolder.OrganizationName) },
            new List<NameValue>{ new NameValue("Nome de Troca da Organização", order.TypedHolder.OrganizationTradeName) },
            new List<NameValue>{ new NameValue("Unidade da Organização", order.TypedHolder.OrganizationUnit) }
        };
    }

    /// <summary>
    /// Without a Nif, the country code and Identification are joined with no separator. For
    /// example, "CV" and "123" give "Identificação: CV123".
    /// </summary>
    public override string GetHolderIdentifierWithLabel(CaboVerdeOrder order)
    {
        if (string.IsNullOrEmpty(order.TypedHolder.Nif))
            return $"Identificação: {order.TypedHolder.IdentificationCountryCode}{order.TypedHolder.Identification}";

        return $"NIF: {order.TypedHolder.Nif}";
    }

    /// <summary>
    /// This copies the same twelve holder fields that UpdateHolderParameters sets, so a reused
    /// holder fully replaces them.
    /// </summary>
    public override void ReuseHolderParameters(CaboVerdeHolder holder, CaboVerdeHolder reusedHolder)
    {
        holder.Nif = reusedHolder.Nif;
        holder.GivenNames = reusedHolder.GivenNames;
        holder.Surnames = reusedHolder.Surnames;
        holder.OrganizationTradeName = reusedHolder.OrganizationTradeName;
        holder.Identification = reusedHolder.Identification;
        holder.IdentificationCountryCode = reusedHolder.IdentificationCountryCode;
        holder.Title = reusedHolder.Title;
        holder.OrganizationUnit = reusedHolder.OrganizationUnit;
        holder.OrganizationName = reusedHolder.OrganizationName;
        holder.BirthCountryCode = reusedHolder.BirthCountryCode;
        holder.State = reusedHolder.State;
        holder.Locality = reusedHolder.Locality;
    }

    /// <summary>
    /// This returns the certificate type's Name, not its CustomTypeDenominator.
    /// </summary>
    public override string GetCertificateTypeDenominator(CaboVerdeOrder order)
    {
        return order.Type.Name;
    }

    /// <summary>
    /// The required-field rules repeat those in ValidateHolderParameters, one case per subtype, and
    /// should be kept aligned with them. Unlike CreateOrderAsync, the resulting holder is fully
    /// populated. Note that the request's CountryCode is stored as BirthCountryCode.
    /// </summary>
    public override Entities.Order CreatePreApprovedOrder(CaboVerdeCertificateType certificateType, CreatePreApprovedOrderCaboVerdeParameters request, BusinessService business)
    {
        switch (certificateType.CaboVerdeType)
        {
            case PkiCaboVerdeCertificateTypes.CaboVerdeSingularCitizenCard:
                fieldIsRequired(business, "GivenNames", request.GivenNames);
                fieldIsRequired(business, "Surnames", request.Surnames);
                fieldIsRequired(business, "Nif", request.Nif);
                break;

            case PkiCaboVerdeCertificateTypes.CaboVerdeSingular:
                fieldIsRequired(business, "GivenNames", request.GivenNames);
                fieldIsRequired(business, "Surnames", request.Surnames);
                fieldIsRequired(business, "Identification", request.Identification);
                fieldIsRequired(business, "IdentificationCountryCode", request.IdentificationCountryCode);
                fieldIsRequired(business, "Nif", request.Nif);
                break;

            case PkiCaboVerdeCertificateTypes.CaboVerdeEmpresarial:
                fieldIsRequired(business, "Organization", request.Organization);
                fieldIsRequired(business, "Identification", request.Identification);
                fieldIsRequired(business, "IdentificationCountryCode", request.IdentificationCountryCode);
                fieldIsRequired(business, "OrganizationTradeName", request.OrganizationTradeName);
                break;
            default: throw new NotSupportedException();
        }

        // The order is built only when every required field for the subtype is present.
        business.EnsureValidModel();

        return new CaboVerdeOrder
        {
            Holder = new CaboVerdeHolder
            {
                Nif = request.Nif,
                GivenNames = request.GivenNames,
                Surnames = request.Surnames,
                OrganizationTradeName = request.OrganizationTradeName,
                Identification = request.Identification,
                IdentificationCountryCode = request.IdentificationCountryCode,
                Title = request.Title,
                OrganizationUnit = request.OrganizationUnit,
                OrganizationName = request.Organization,
                BirthCountryCode = request.CountryCode,
                State = request.State,
                Locality = request.Locality
            }
        };
    }

    /// <summary>
    /// The Cabo Verde block is mandatory, and a null block raises ApiException. When the block is
    /// present, its subtype, electronic-invoice flag and custom denominator replace the type's
    /// current values.
    /// </summary>
    public override void UpdateCertificateType(CaboVerdeCertificateType certificateType, CertificateTypeBaseRequest request)
    {
        if (request.CaboVerdeParameters == null)
            throw new ApiException(ErrorCodes.CaboVerdeParameterRequired, "CaboVerdeParams is required");

        certificateType.CaboVerdeType = request.CaboVerdeParameters.Type;
        certificateType.IsFaturaEletronica = request.CaboVerdeParameters.IsFaturaEletronica;
        certificateType.CustomTypeDenominator = request.CaboVerdeParameters.CustomTypeDenominator;
    }

    /// <summary>
    /// Only the two singular subtypes are treated as personal. Empresarial, and any other value,
    /// counts as organizational. The cast expects order.Type to be a CaboVerdeCertificateType.
    /// </summary>
    protected override bool IsOrganizational(CaboVerdeOrder order)
    {
        switch ((order.Type as CaboVerdeCertificateType).CaboVerdeType)
        {
            case PkiCaboVerdeCertificateTypes.CaboVerdeSingular:
            case PkiCaboVerdeCertificateTypes.CaboVerdeSingularCitizenCard:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// The base fill runs first so that the organizational overrides below are not overwritten. For
    /// business certificates the subject name becomes the trade name rather than a person's name.
    /// </summary>
    public override PrepareCertificateIssuingResponse2 FillPrepareCertificateIssuingResponse(PrepareCertificateIssuingRequest request, CaboVerdeOrder order, PrepareCertificateIssuingResponse2 response)
    {
        base.FillPrepareCertificateIssuingResponse(request, order, response);

        if (IsOrganizational(order))
        {
            response.SubjectName = (order.Holder as CaboVerdeHolder).OrganizationTradeName;
            response.OrganizationName = order.Holder.OrganizationName;
        }

        return response;
    }

    /// <summary>
    /// This uses the same Nif-or-Identification choice as GetHolderIdentifierWithLabel, so the
    /// label agrees with that text.
    /// </summary>
    public override string GetSubjectIdentifierLabel(CaboVerdeOrder order)
    {
        if (string.IsNullOrEmpty(order.TypedHolder.Nif))
            return "Identificação";

        return "NIF";
    }

    /// <summary>
    /// The identifier is read from the holder's Identifier property directly, without the Nif check
    /// that the label methods make.
    /// </summary>
    public override string GetSubjectIdentifier(CaboVerdeOrder order)
    {
        return order.Holder.Identifier;
    }
}
