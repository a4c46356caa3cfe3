/*
 * Handles SSL certificate orders: it checks the holder data sent through the API, stores it on
 * SslHolder entities, and later turns the stored holder and its certificate type into the
 * parameters used to issue the certificate. Data moves in this order: incoming parameters are
 * validated (ValidateHolderParameters, or CreatePreApprovedOrder for pre-approved orders), copied
 * onto the holder, and then read back by GetOrderCertificateParametersAsync and the display and
 * issuing helpers. The certificate type's settings decide part of that validation and part of the
 * certificate content: field modes, the maximum number of alternative names, key usages and the
 * registration scheme. UpdateCertificateType sets those settings. The only injected state is the
 * flavour service, and it is used only to supply the state list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Api = Melsano.AmpliaRegNg.Api;
using Entities = Melsano.AmpliaRegNg.Site.Entities;
using Business = Melsano.AmpliaRegNg.Site.Business;
using Classes = Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services.Flavours;

namespace Melsano.AmpliaRegNg.Site.Services.Formats
{
using Amplia = Melsano.Amplia.Api;
public class SslCertificateFormatService :
    TypedCertificateFormatService <
        Entities.SslOrder,
        Entities.SslHolder,
        Api.Orders.SslOrderParameters,
        Api.Holders.SslHolderParameters,
        Api.Orders.SslOrderCreateParameters,
        Api.Holders.SslUpdateHolderParameters,
        Entities.SslCertificateType,
        Api.Orders.CreatePreApprovedOrderSslParameters >
{
    /// <summary>
    /// This limit is used in two places: as the longest allowed alternative DNS name, in
    /// characters, and as the upper bound accepted for a certificate type's MaxAlternativeDnsNames
    /// in fillCertificateType.
    /// </summary>
    public const int MAX_ALTERNATIVE_DNS_NAME_LENGTH = 200;
    /// <summary>
    /// Read only by the States property. No other member uses it.
    /// </summary>
    private readonly IFlavourService flavourService;
    public SslCertificateFormatService( IFlavourService flavourService )
    {
        this.flavourService = flavourService;
    }

    /// <summary>
    /// Returns true because FillFromCsr below maps the CSR subject onto the holder.
    /// </summary>
    public override bool CanFillFromCsr
    {
        get { return true; }
    }

    public override Dictionary < string, Api.Addresses.StateModel > States
    {
        get { return flavourService.States; }
    }

    /// <summary>
    /// Starts an order whose holder has only a fresh Guid and the primary DNS name. The certificate
    /// type argument and the context are not read. Every other holder field stays unset until
    /// something like UpdateHolderParameters fills it.
    /// </summary>
    protected override Task < Entities.SslOrder > CreateOrderAsync( Api.Orders.SslOrderCreateParameters parameters, Entities.SslCertificateType a, OrderCreationContext context = null )
    {
        return Task.FromResult( new Entities.SslOrder
        {
            Holder = new Entities.SslHolder
            {
                Id = Guid.NewGuid(),
                PrimaryDnsName = parameters.PrimaryDnsName,
            },
        } );
    }

    /// <summary>
    /// Runs every check and records one model error per failing check before calling
    /// EnsureValidModel. A request that is missing several fields therefore gets all of its errors
    /// recorded, not just the first one.
    /// </summary>
    protected override void ValidateHolderParameters(
        Entities.SslOrder order,
        Api.Holders.SslUpdateHolderParameters parameters,
        Business.BusinessService business )
    {
        // IsNullOrEmpty accepts whitespace, so a value of only spaces passes these required
        // checks. It is trimmed to empty later, when the certificate parameters are built.
        if( String.IsNullOrEmpty( parameters.CountryCode ) )
        {
            business.AddModelError( "CountryCode", "The CountryCode is required" );
        }
        if( String.IsNullOrEmpty( parameters.Organization ) )
        {
            business.AddModelError( "Organization", "The Organization is required" );
        }
        if( String.IsNullOrEmpty( parameters.PrimaryDnsName ) )
        {
            business.AddModelError( "PrimaryDnsName", "The PrimaryDnsName is required" );
        }
        if( String.IsNullOrEmpty( parameters.StreetAddress ) )
        {
            business.AddModelError( "StreetAddress", "The StreetAddress is required" );
        }
        if( String.IsNullOrEmpty( parameters.Locality ) )
        {
            business.AddModelError( "Locality", "The Locality is required" );
        }
        if( String.IsNullOrEmpty( parameters.State ) )
        {
            business.AddModelError( "State", "The State is required" );
        }

        // The serial number's rule comes from the certificate type. AlwaysRequired rejects an
        // empty value and AlwaysForbidden rejects a present one. Any other mode accepts either.
        if( String.IsNullOrEmpty( parameters.SerialNumber ) &&
            order.TypedCertificateType.SerialNumberMode == Api.CertificateFieldModes.AlwaysRequired )
        {
            business.AddModelError( "SerialNumber", "The SerialNumber is required" );
        }
        if( !String.IsNullOrEmpty( parameters.SerialNumber ) &&
            order.TypedCertificateType.SerialNumberMode == Api.CertificateFieldModes.AlwaysForbidden )
        {
            business.AddModelError( "SerialNumber", "The SerialNumber cannot be specified" );
        }
        // BusinessCategory is nullable, and null counts as missing. Later code reads
        // BusinessCategory.Value and the enum-to-text mapping, which depend on this check.
        if( parameters.BusinessCategory == null )
        {
            business.AddModelError( "BusinessCategory", "The BusinessCategory is required" );
        }

        // A null list skips both checks. Example: with MaxAlternativeDnsNames set to 3, a list of
        // 4 names gets the count error. A single name of 201 characters gets the length error.
        // Both errors can be recorded under the same key.
        if( parameters.AlternativeDnsNames != null )
        {
            if( parameters.AlternativeDnsNames.Count > order.TypedCertificateType.MaxAlternativeDnsNames )
            {
                business.AddModelError( "AlternativeDnsNames",
                    $"At most {order.TypedCertificateType.MaxAlternativeDnsNames} alternative DNS names may be specified" );
            }
            if( parameters.AlternativeDnsNames.Any( d => d.Length > MAX_ALTERNATIVE_DNS_NAME_LENGTH ) )
            {
                business.AddModelError( "AlternativeDnsNames",
                    $"The max length for each alternative DNS name is {MAX_ALTERNATIVE_DNS_NAME_LENGTH}" );
            }
        }

        // Same required/forbidden rule as SerialNumber, but driven by the type's EVCountryMode.
        if( String.IsNullOrEmpty( parameters.EVCountryCode ) &&
            order.TypedCertificateType.EVCountryMode == Api.CertificateFieldModes.AlwaysRequired )
        {
            business.AddModelError( "EVCountryCode", "The EVCountryCode is required" );
        }
        if( !String.IsNullOrEmpty( parameters.EVCountryCode ) &&
            order.TypedCertificateType.EVCountryMode == Api.CertificateFieldModes.AlwaysForbidden )
        {
            business.AddModelError( "EVCountryCode", "The EVCountryCode cannot be specified" );
        }

        // Comes after all checks so that every field error is already recorded when the model's
        // validity is enforced.
        business.EnsureValidModel();
    }

    /// <summary>
    /// Copies every field without any null check. A null in the parameters overwrites a value the
    /// holder already had.
    /// </summary>
    protected override void UpdateHolderParameters(
        Entities.SslHolder holder,
        Api.Holders.SslUpdateHolderParameters parameters )
    {
        holder.SerialNumber = parameters.SerialNumber;
        holder.CountryCode = parameters.CountryCode;
        holder.OrganizationName = parameters.Organization;
        holder.OrganizationUnit = parameters.OrganizationUnit;
        holder.PrimaryDnsName = parameters.PrimaryDnsName;
        holder.State = parameters.State;
        holder.Locality = parameters.Locality;
        holder.StreetAddress = parameters.StreetAddress;
        holder.AlternativeDnsNamesList = parameters.AlternativeDnsNames;
        holder.BusinessCategory = parameters.BusinessCategory;
        holder.ZipCode = parameters.ZipCode;
        holder.EVCountryCode = parameters.EVCountryCode;
    }

    /// <summary>
    /// Returns an object with no properties set. The SSL order has no order-level fields to expose
    /// here.
    /// </summary>
    protected override Api.Orders.SslOrderParameters GetOrderParameters( Entities.SslOrder order )
    {
        return new Api.Orders.SslOrderParameters {  };
    }

    /// <summary>
    /// Maps the stored holder back to its API shape. OrganizationName is exposed under the name
    /// Organization.
    /// </summary>
    protected override Api.Holders.SslHolderParameters GetHolderParameters( Entities.SslHolder holder )
    {
        return new Api.Holders.SslHolderParameters
        {
            SerialNumber = holder.SerialNumber,
            CountryCode = holder.CountryCode,
            Organization = holder.OrganizationName,
            OrganizationUnit = holder.OrganizationUnit,
            PrimaryDnsName = holder.PrimaryDnsName,
            State = holder.State,
            Locality = holder.Locality,
            StreetAddress = holder.StreetAddress,
            AlternativeDnsNames = holder.AlternativeDnsNamesList,
            BusinessCategory = holder.BusinessCategory,
            EVCountryCode = holder.EVCountryCode,
        };
    }

    /// <summary>
    /// Builds the issuing parameters from the holder and the certificate type. Each text field uses
    /// ?. before Trim, so a null field stays null in the subject name instead of throwing.
    /// BusinessCategory becomes display text through getBusinessCategory, and that text is then
    /// trimmed.
    /// </summary>
    protected override Task < Amplia.CertificateFormatting.CertificateParameters >
        GetOrderCertificateParametersAsync( Entities.SslOrder order )
    {
        var certParams = new Amplia.CertificateFormatting.SslCertificateParameters();
        certParams.SubjectName = new Amplia.NameModel
        {
            Country = order.TypedHolder.CountryCode?.Trim(),
            Organization = order.TypedHolder.OrganizationName?.Trim(),
            OrganizationUnit = order.TypedHolder.OrganizationUnit?.Trim(),
            StreetAddress = order.TypedHolder.StreetAddress?.Trim(),
            Locality = order.TypedHolder.Locality?.Trim(),
            StateName = order.TypedHolder.State?.Trim(),
            PostalCode = order.TypedHolder.ZipCode?.Trim(),
            SerialNumber = order.TypedHolder.SerialNumber?.Trim(),
            BusinessCategory = order.TypedHolder.BusinessCategory == null ? null : getBusinessCategory( order.TypedHolder.BusinessCategory.Value ).Trim(),
            EVCountry = order.TypedHolder.EVCountryCode?.Trim(),
        };
        certParams.DnsNames = new List<string> {  order.TypedHolder.PrimaryDnsName  }
            .Concat( order.TypedHolder.AlternativeDnsNamesList )
            .Distinct()
            .ToList()
            .ConvertAll(d => d.Trim());
        // Key usages and extended key usages come from the certificate type, not from the request.
        // Every order of that type gets the same values.
        certParams.KeyUsages = order.TypedCertificateType.KeyUsages;
        certParams.ExtendedKeyUsages = order.TypedCertificateType.ExtendedKeyUsages;
        // The compliance flag and the qualified type come straight from the type.
        // LegislationCountries is null when no legislation country code is set. Otherwise it is a
        // one-item list holding the trimmed code.
        certParams.QualifiedStatements = new Amplia.QualifiedCertificateStatementsModel
        {
            Compliance = order.TypedCertificateType.IncludeComplianceStatement,
            Type = order.TypedCertificateType.QualifiedType,
            LegislationCountries = string.IsNullOrEmpty( order.TypedCertificateType.LegislationCountryCode ) ?
                null : new List<string>{ order.TypedCertificateType.LegislationCountryCode.Trim() },
        };
        // This may be null. getOrganizationIdentifier returns null unless all three of its inputs
        // are present.
        certParams.OrganizationIdentifier = getOrganizationIdentifier( order );
        // The cast is needed because Task.FromResult infers its type from its argument. A Task of
        // the SSL subtype is not a Task of the base CertificateParameters.
        return Task.FromResult( (Amplia.CertificateFormatting.CertificateParameters) certParams );
    }

        /// <summary>
        /// Returns an identifier only when the type has a registration scheme and the holder has
        /// both an EV country code and a serial number. If any of the three is null or empty, it
        /// returns null. The three values are trimmed into scheme, country and reference.
        /// </summary>
        private Amplia.CertificateFormatting.SslOrganizationIdentifierModel getOrganizationIdentifier( Entities.SslOrder order )
    {
        if( string.IsNullOrEmpty( order.TypedCertificateType.RegistrationSchemeIdentifier ) ||
            string.IsNullOrEmpty( order.TypedHolder.EVCountryCode ) ||
            string.IsNullOrEmpty( order.TypedHolder.SerialNumber ) )
        {
            return null;
        }
        return new Amplia.CertificateFormatting.SslOrganizationIdentifierModel
        {
            RegistrationScheme = order.TypedCertificateType.RegistrationSchemeIdentifier.Trim(),
            RegistrationCountry = order.TypedHolder.EVCountryCode.Trim(),
            RegistrationReference = order.TypedHolder.SerialNumber.Trim(),
        };
    }

    /// <summary>
    /// Flattens the identifier into one string as scheme + country + "-" + reference. Example:
    /// scheme "ABC", country "BR", reference "123" gives "ABCBR-123". It returns null whenever
    /// getOrganizationIdentifier does.
    /// </summary>
    private string getOrganizationIdentifierField( Entities.SslOrder order )
    {
        var orgId = getOrganizationIdentifier( order );
        if( orgId == null )
        {
            return null;
        }
        return orgId.RegistrationScheme + orgId.RegistrationCountry + "-" + orgId.RegistrationReference;
    }

    /// <summary>
    /// Turns the enum into the text placed in the certificate subject and in the document listing.
    /// Any value other than the three handled here throws NotImplementedException, for both of
    /// those callers.
    /// </summary>
    private string getBusinessCategory(Api.BusinessCategories businessCategory)
    {
        switch (businessCategory)
        {
            case Api.BusinessCategories.BusinessEntity:
                return "Business Entity";
            case Api.BusinessCategories.GovernmentEntity:
                return "Government Entity";
            case Api.BusinessCategories.NonCommercialEntity:
                return "Non-Commercial Entity";
            default:
                throw new NotImplementedException();
        }
    }



    /// <summary>
    /// A short three-line summary of the holder with Portuguese labels: primary DNS name,
    /// organization and country.
    /// </summary>
    public override List<Classes.NameValue> GetHolderInfo(Entities.SslOrder order)
    {
        return new List<Classes.NameValue>
        {
            new Classes.NameValue( "Nome de DNS primário", order.TypedHolder.PrimaryDnsName ),
            new Classes.NameValue( "Organização", order.TypedHolder.OrganizationName ),
            new Classes.NameValue( "País", order.TypedHolder.CountryCode ),
        };
    }

    /// <summary>
    /// Each label/value pair is wrapped in its own inner list, so each one forms a separate group
    /// in the result. Calling BusinessCategory.Value relies on the category being set, which holder
    /// validation requires. The alternative names are joined with ", " into a single value.
    /// </summary>
    public override List<List<Classes.NameValue>> GetDocumentHolderInfo(Entities.SslOrder order)
    {
        return new List<List<Classes.NameValue>>
        {
            new List<Classes.NameValue> { new Classes.NameValue("Nome de DNS primário", order.TypedHolder.PrimaryDnsName) },
            new List<Classes.NameValue> { new Classes.NameValue("Número de série", order.TypedHolder.SerialNumber) },
            new List<Classes.NameValue> { new Classes.NameValue("Organização", order.TypedHolder.OrganizationName) },
            new List<Classes.NameValue> { new Classes.NameValue("Unidade da organização", order.TypedHolder.OrganizationUnit) },
            new List<Classes.NameValue> { new Classes.NameValue("Categoria de negócio", getBusinessCategory(order.TypedHolder.BusinessCategory.Value)) },
            new List<Classes.NameValue> { new Classes.NameValue("Endereço (nome da rua, local, avenida e número)", order.TypedHolder.StreetAddress) },
            new List<Classes.NameValue> { new Classes.NameValue("Localidade (cidade ou município)", order.TypedHolder.Locality) },
            new List<Classes.NameValue> { new Classes.NameValue("Nome do estado ou província", order.TypedHolder.State) },
            new List<Classes.NameValue> { new Classes.NameValue("País", order.TypedHolder.CountryCode) },
            new List<Classes.NameValue> { new Classes.NameValue("Código postal", order.TypedHolder.ZipCode) },
            new List<Classes.NameValue> { new Classes.NameValue("Nomes alternativos de DNS", string.Join(", ", order.TypedHolder.AlternativeDnsNamesList)) },
        };
    }

    /// <summary>
    /// Shows the primary DNS name as the holder's identifier, after a fixed Portuguese label.
    /// </summary>
    public override string GetHolderIdentifierWithLabel(Entities.SslOrder order)
    {
        return "Nome de DNS primário: " + order.TypedHolder.PrimaryDnsName;
    }

    /// <summary>
    /// Copies the contact and organization data from a previous holder onto a new one. The new
    /// holder's own identity is left unchanged. The alternative-names list is assigned directly,
    /// not rebuilt.
    /// </summary>
    public override void ReuseHolderParameters(Entities.SslHolder holder, Entities.SslHolder reusedHolder)
    {
        holder.SerialNumber = reusedHolder.SerialNumber;
        holder.CountryCode = reusedHolder.CountryCode;
        holder.OrganizationName = reusedHolder.OrganizationName;
        holder.OrganizationUnit = reusedHolder.OrganizationUnit;
        holder.PrimaryDnsName = reusedHolder.PrimaryDnsName;
        holder.State = reusedHolder.State;
        holder.Locality = reusedHolder.Locality;
        holder.StreetAddress = reusedHolder.StreetAddress;
        holder.AlternativeDnsNamesList = reusedHolder.AlternativeDnsNamesList;
        holder.BusinessCategory = reusedHolder.BusinessCategory;
        holder.ZipCode = reusedHolder.ZipCode;
    }

    /// <summary>
    /// The denominator is just the name of the order's certificate type.
    /// </summary>
    public override string GetCertificateTypeDenominator(Entities.SslOrder order)
    {
        return order.Type.Name;
    }

    /// <summary>
    /// Runs the same checks as ValidateHolderParameters, but reads the field modes and limits
    /// directly from certificateType because no order exists yet. The order is only built after all
    /// the checks pass.
    /// </summary>
    public override Entities.Order CreatePreApprovedOrder(Entities.SslCertificateType certificateType,
        Api.Orders.CreatePreApprovedOrderSslParameters request, Business.BusinessService business)
    {
        if (String.IsNullOrEmpty(request.CountryCode))
        {
            business.AddModelError("CountryCode", "The CountryCode is required");
        }
        if (String.IsNullOrEmpty(request.Organization))
        {
            business.AddModelError("Organization", "The Organization is required");
        }
        if (String.IsNullOrEmpty(request.PrimaryDnsName))
        {
            business.AddModelError("PrimaryDnsName", "The PrimaryDnsName is required");
        }
        if (String.IsNullOrEmpty(request.StreetAddress))
        {
            business.AddModelError("StreetAddress", "The StreetAddress is required");
        }
        if (String.IsNullOrEmpty(request.Locality))
        {
            business.AddModelError("Locality", "The Locality is required");
        }
        if (String.IsNullOrEmpty(request.State))
        {
            business.AddModelError("State", "The State is required");
        }

        if (String.IsNullOrEmpty(request.SerialNumber) &&
            certificateType.SerialNumberMode == Api.CertificateFieldModes.AlwaysRequired)
        {
            business.AddModelError("SerialNumber", "The SerialNumber is required");
        }
        if (!String.IsNullOrEmpty(request.SerialNumber) &&
            certificateType.SerialNumberMode == Api.CertificateFieldModes.AlwaysForbidden)
        {
            business.AddModelError("SerialNumber", "The SerialNumber cannot be specified");
        }
        if (request.BusinessCategory == null)
        {
            business.AddModelError("BusinessCategory", "The BusinessCategory is required");
        }

        if (request.AlternativeDnsNames != null)
        {
            if (request.AlternativeDnsNames.Count > certificateType.MaxAlternativeDnsNames)
            {
                business.AddModelError("AlternativeDnsNames", $"At most {certificateType.MaxAlternativeDnsNames} alternative DNS names may be specified");
            }
            if (request.AlternativeDnsNames.Any(d => d.Length > MAX_ALTERNATIVE_DNS_NAME_LENGTH))
            {
                business.AddModelError("AlternativeDnsNames", $"The max length for each alternative DNS name is {MAX_ALTERNATIVE_DNS_NAME_LENGTH}");
            }
        }
        if (String.IsNullOrEmpty(request.EVCountryCode) &&
            certificateType.EVCountryMode == Api.CertificateFieldModes.AlwaysRequired)
        {
            business.AddModelError("EVCountryCode", "The EVCountryCode is required");
        }
        if (!String.IsNullOrEmpty(request.EVCountryCode) &&
            certificateType.EVCountryMode == Api.CertificateFieldModes.AlwaysForbidden)
        {
            business.AddModelError("EVCountryCode", "The EVCountryCode cannot be specified");
        }

        // Nothing below runs for an invalid request, so an order is only created from parameters
        // that passed every check above.
        business.EnsureValidModel();

        // The holder gets every request field, ZipCode and EVCountryCode included, in the same
        // mapping that UpdateHolderParameters uses.
        return new Entities.SslOrder
        {
            Holder = new Entities.SslHolder
            {
                
                SerialNumber = request.SerialNumber,
                CountryCode = request.CountryCode,
                OrganizationName = request.Organization,
                OrganizationUnit = request.OrganizationUnit,
                PrimaryDnsName = request.PrimaryDnsName,
                State = request.State,
                Locality = request.Locality,
                StreetAddress = request.StreetAddress,
                AlternativeDnsNamesList = request.AlternativeDnsNames,
                BusinessCategory = request.BusinessCategory,
                ZipCode = request.ZipCode,
                EVCountryCode = request.EVCountryCode,
            }
        };
    }

    /// <summary>
    /// SSL settings are required on a type update. Without them the update is rejected with
    /// MissingParameter, before fillCertificateType changes anything.
    /// </summary>
    public override void UpdateCertificateType(Entities.SslCertificateType certificateType,
        Api.CertificateTypes.CertificateTypeBaseRequest request)
    {
        if (request.SslParameters == null)
        {
            throw new Classes.ApiException(Api.ErrorCodes.MissingParameter, "SslParams is required");
        }
        fillCertificateType(certificateType, request.SslParameters);
    }

    /// <summary>
    /// Accepts MaxAlternativeDnsNames only from 0 to 200 inclusive. Both range checks run before
    /// any assignment, so a rejected request leaves the certificate type exactly as it was.
    /// </summary>
    private void fillCertificateType(Entities.SslCertificateType certificateType,
        Api.CertificateTypes.CertificateTypeSslParametersData request)
    {
        if (request.MaxAlternativeDnsNames < 0)
        {
            throw new Classes.ApiException(Api.ErrorCodes.InvalidMaxAlternativeDnsNames, "Invalid max alternative dns names, min value is 0");
        }
        if (request.MaxAlternativeDnsNames > MAX_ALTERNATIVE_DNS_NAME_LENGTH)
        {
            throw new Classes.ApiException(Api.ErrorCodes.InvalidMaxAlternativeDnsNames, $"Invalid max alternative dns names, max value is {MAX_ALTERNATIVE_DNS_NAME_LENGTH}");
        }

        // These settings decide how later orders of this type are validated: the field modes and
        // the maximum name count. They also decide the key usages, qualified statements and
        // organization identifier of the certificates issued.
        certificateType.KeyUsages = request.KeyUsages;
        certificateType.ExtendedKeyUsages = request.ExtendedKeyUsages;
        certificateType.IncludeComplianceStatement = request.IncludeComplianceStatement;
        certificateType.QualifiedType = request.QualifiedType;
        certificateType.MaxAlternativeDnsNames = request.MaxAlternativeDnsNames;
        certificateType.SerialNumberMode = request.SerialNumberMode;
        certificateType.EVCountryMode = request.EVCountryMode;
        certificateType.RegistrationSchemeIdentifier = request.RegistrationSchemeIdentifier;
        certificateType.LegislationCountryCode = request.LegislationCountryCode;
    }

    /// <summary>
    /// Takes the CSR subject's common name as the primary DNS name, and copies the organization,
    /// unit, country, serial number, locality and state onto the holder. The street address, postal
    /// code, business category, EV country and alternative names are left unchanged.
    /// </summary>
    public override void FillFromCsr(Entities.SslOrder order, Melsano.Pki.Csr csr)
    {
        order.TypedHolder.PrimaryDnsName = csr.Subject.CommonName;
        order.TypedHolder.OrganizationUnit = csr.Subject.OrganizationUnit;
        order.TypedHolder.OrganizationName = csr.Subject.Organization;
        order.TypedHolder.CountryCode = csr.Subject.Country;
        order.TypedHolder.SerialNumber = csr.Subject.SerialNumber;
        order.TypedHolder.Locality = csr.Subject.Locality;
        order.TypedHolder.State = csr.Subject.StateName;
    }

    /// <summary>
    /// Every SSL order is treated as organizational, whatever its content.
    /// </summary>
    protected override bool IsOrganizational( Entities.SslOrder order )
    {
        return true;
    }

    /// <summary>
    /// SubjectIdentifier is taken from the order's own SerialNumber, not from the holder's.
    /// SubjectName is the primary DNS name. OrganizationIdentifier is the flattened string from
    /// getOrganizationIdentifierField, or null when one of its inputs is missing.
    /// </summary>
    public override Api.Orders.PrepareCertificateIssuingResponse2 FillPrepareCertificateIssuingResponse( Api.Orders.PrepareCertificateIssuingRequest request, Entities.SslOrder order, Api.Orders.PrepareCertificateIssuingResponse2 response )
    {
        response.SubjectIdentifier = order.SerialNumber;
        response.SubjectName = order.TypedHolder.PrimaryDnsName;
        response.OrganizationIdentifier = getOrganizationIdentifierField( order );
        response.OrganizationName = order.TypedHolder.OrganizationName;
        return response;
    }

    /// <summary>
    /// Returns the holder's Name property, not the PrimaryDnsName that
    /// FillPrepareCertificateIssuingResponse uses as the subject name.
    /// </summary>
    public override string GetSubjectName( Entities.SslOrder order )
    {
        return order.TypedHolder.Name;
    }

    /// <summary>
    /// A fixed English label, unlike the Portuguese labels used in the holder listings above.
    /// </summary>
    public override string GetSubjectIdentifierLabel( Entities.SslOrder order )
    {
        return "Serial Number";
    }

    /// <summary>
    /// The holder's serial number. It can be null or empty when the type's SerialNumberMode allows
    /// it to be left out.
    /// </summary>
    public override string GetSubjectIdentifier( Entities.SslOrder order )
    {
        return order.TypedHolder.SerialNumber;
    }
}
}
