/*
 * Implements the Brazil-specific steps of certificate ordering by filling in the hooks of the
 * generic typed certificate-format base class. On order creation it validates organization data
 * and can run an RFB check of the holder's CPF and birth date, comparing the returned name and
 * organization name. When NorletraPSBio biometric collection is configured, it also looks up
 * whether the CPF exists and records the results in the creation context. Later calls update,
 * validate, reuse and show holder data, turn stored NorletraPSBio fields into API status models,
 * and build PKI Brazil certificate parameters, including organizational units resolved per
 * certificate type.
 */
using Order = Melsano.AmpliaRegNg.Site.Entities.Order;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Services.Flavours.Brazil;
using Melsano.AmpliaRegNg.Site.Services.Rfb;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Client;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services.Formats
{
    /// <summary>
    /// Subclass for the Brazil flavour; the base class fixes the order, holder, parameter and
    /// certificate-type types that each override below receives.
    /// </summary>
    public class BrazilCertificateFormatService :
        TypedCertificateFormatService<
            BrazilOrder, BrazilHolder, BrazilOrderParameters, BrazilHolderParameters,
            BrazilOrderCreateParameters, BrazilUpdateHolderParameters, BrazilCertificateType,
            CreatePreApprovedOrderBrazilParameters>
    {
        private readonly BrazilFlavourService brazilFlavourService;
        private readonly RfbQueryService rfbQueryService;
        /// <summary>
        /// Its IsEnabled result decides whether order creation calls the RFB query at all.
        /// </summary>
        private readonly IOptions<RfbQueryConfig> rfbQueryConfig;
        private readonly IAmpliaService ampliaService;
        private readonly IAmpliaHelperService ampliaHelperService;
        private readonly IOptions<NorletraPSBioConfig> norletraPSBioConfig;
        private readonly INorletraPSBioService norletraPSBioService;
        /// <summary>
        /// Read on each use: BrazilIdentificationFieldMode drives holder validation and RG output,
        /// and BiometricCollectionType gates the CPF-exists lookup.
        /// </summary>
        private readonly IOptions<OrderConfig> orderConfig;
        /// <summary>
        /// Builds the NorletraPSBio report file models exposed by GetOrderParameters.
        /// </summary>
        private readonly ModelConverter mc;
        private readonly IAccessTicketProvider accessTicketProvider;

        public BrazilCertificateFormatService(
            BrazilFlavourService brazilFlavourService,
            RfbQueryService rfbQueryService,
            IOptions<RfbQueryConfig> rfbQueryConfig,
            IAmpliaService ampliaService,
            IAmpliaHelperService ampliaHelperService,
            IOptions<NorletraPSBioConfig> norletraPSBioConfig,
            INorletraPSBioService norletraPSBioService,
            IOptions<OrderConfig> orderConfig,
            ModelConverter mc,
            IAccessTicketProvider accessTicketProvider)
        {
            this.brazilFlavourService = brazilFlavourService;
            this.rfbQueryService = rfbQueryService;
            this.rfbQueryConfig = rfbQueryConfig;
            this.ampliaService = ampliaService;
            this.ampliaHelperService = ampliaHelperService;
            this.norletraPSBioConfig = norletraPSBioConfig;
            this.norletraPSBioService = norletraPSBioService;
            this.orderConfig = orderConfig;
            this.mc = mc;
            this.accessTicketProvider = accessTicketProvider;
        }

        /// <summary>
        /// Delegates to the flavour service; UpdateHolderParameters checks state input against the
        /// codes in this dictionary.
        /// </summary>
        public override Dictionary<string, Api.Addresses.StateModel> States => brazilFlavourService.States;

        /// <summary>
        /// Validates, then builds an unsaved order from the create parameters. The order is:
        /// organization checks, optional RFB query, order construction, optional CPF lookup. Any
        /// failed check throws ApiException before an order exists.
        /// </summary>
        protected override async Task<BrazilOrder> CreateOrderAsync(BrazilOrderCreateParameters parameters, BrazilCertificateType certificateType, OrderCreationContext context = null)
        {

            // This is null unless a BrazilOrderCreationContext is passed. The RFB and NorletraPSBio
            // branches below write to it, so callers must supply one whenever either is enabled.
            var brazilContext = context as BrazilOrderCreationContext;

            // OrganizationValidated types need both the organization name and the CNPJ; other
            // types skip these checks.
            if (certificateType.BrazilType == PkiBrazilCertificateTypes.OrganizationValidated)
            {
                if (string.IsNullOrEmpty(parameters.OrganizationName))
                    throw new ApiException(ErrorCodes.InvalidOrderParameters, "Organization name is required");
                if (string.IsNullOrEmpty(parameters.Cnpj))
                    throw new ApiException(ErrorCodes.InvalidOrderParameters, "CNPJ is required");
            }

            if (rfbQueryConfig.Value.IsEnabled())
            {
                // The CNPJ is sent only for OrganizationValidated types; for all other types the
                // query gets null and covers only CPF and birth date.
                var rfbQueryResponse = await rfbQueryService.PerformQueryAsync(parameters.Cpf, Util.ParseIso8601Date(parameters.BirthDate), certificateType.BrazilType == PkiBrazilCertificateTypes.OrganizationValidated ? parameters.Cnpj : null);

                if (!rfbQueryResponse.Approved)
                    throw new ApiException(ErrorCodes.RfbQueryNotApproved, $"RfbQuery not approved: {rfbQueryResponse.Failure}");

                // The comparison ignores case using invariant culture, so "Maria Silva" matches
                // "MARIA SILVA". Any other difference, such as extra spaces or missing accents,
                // still throws RfbQueryNameMismatch.
                if (!string.Equals(rfbQueryResponse.Name, parameters.Name, StringComparison.InvariantCultureIgnoreCase))
                    throw new ApiException(ErrorCodes.RfbQueryNameMismatch, "Name mismatch in RFB query");

                // The organization name is compared only for OrganizationValidated types, using
                // the same case-insensitive rule as the holder name.
                if (certificateType.BrazilType == PkiBrazilCertificateTypes.OrganizationValidated && !string.Equals(rfbQueryResponse.OrganizationName, parameters.OrganizationName, StringComparison.InvariantCultureIgnoreCase))
                    throw new ApiException(ErrorCodes.RfbQueryOrgNameMismatch, "Organization name mismatch in RFB query");

                // Set only after every RFB check above has passed.
                brazilContext.RfbQueryApproved = true;

            }

            // The birth date is parsed from the ISO 8601 string again here. The CNPJ is stored as
            // the holder's organization identifier, which GetSubjectIdentifier and the CNPJ
            // display rows read later.
            var order = new BrazilOrder()
            {
                Holder = new BrazilHolder()
                {
                    Cpf = parameters.Cpf,
                    FullName = parameters.Name,
                    BirthDate = Util.ParseIso8601Date(parameters.BirthDate),
                    OrganizationName = parameters.OrganizationName,
                    OrganizationIdentifier = parameters.Cnpj,
                },
                HolderHasCnh = parameters.HolderHasCnh,
            };

            if (orderConfig.Value.BiometricCollectionType == BiometricCollectionTypes.NorletraPSBio)
            {
                // The lookup result is stored in the context, not on the order, so the caller
                // decides what to do with it.
                var cpfExistsData = await norletraPSBioService.CpfExistsWithSourceAsync(parameters.Cpf);
                brazilContext.CpfExistsData = cpfExistsData;
            }

            return order;
        }

        /// <summary>
        /// Reports problems through business.AddModelError instead of throwing. All four
        /// identification fields are checked, so every missing one is reported in a single pass.
        /// Keys are prefixed with "Parameters." to match the request shape. Nothing is checked
        /// unless the field mode is Required.
        /// </summary>
        protected override void ValidateHolderParameters(BrazilOrder order, BrazilUpdateHolderParameters parameters, BusinessService business)
        {
            if (orderConfig.Value.BrazilIdentificationFieldMode == FieldModes.Required)
            {
                if (string.IsNullOrEmpty(parameters.Identification)) business.AddModelError($"Parameters.{nameof(parameters.Identification)}", $"The field {nameof(parameters.Identification)} is required");
                if (parameters.IdentificationType == null) business.AddModelError($"Parameters.{nameof(parameters.IdentificationType)}", $"The field {nameof(parameters.IdentificationType)} is required");
                if (string.IsNullOrEmpty(parameters.IdentificationExpediter)) business.AddModelError($"Parameters.{nameof(parameters.IdentificationExpediter)}", $"The field {nameof(parameters.IdentificationExpediter)} is required");
                if (string.IsNullOrEmpty(parameters.IdentificationFederativeUnit)) business.AddModelError($"Parameters.{nameof(parameters.IdentificationFederativeUnit)}", $"The field {nameof(parameters.IdentificationFederativeUnit)} is required");
            }
        }

        protected override void UpdateHolderParameters(BrazilHolder holder, BrazilUpdateHolderParameters parameters)
        {
            // The federative unit is compared against each state's Code value, while the address
            // state code below is compared against the dictionary keys. Empty values skip both
            // checks.
            if (!string.IsNullOrEmpty(parameters.IdentificationFederativeUnit) && !States.Values.Any(s => s.Code == parameters.IdentificationFederativeUnit))
                throw new ApiException(ErrorCodes.InvalidState, $"Identification federative unit {parameters.IdentificationFederativeUnit} is not a valid Brazil state");

            if (!string.IsNullOrEmpty(parameters.Address?.StateCode) && !States.ContainsKey(parameters.Address.StateCode))
                throw new ApiException(ErrorCodes.InvalidState, $"Invalid state: '{parameters.Address.StateCode}'");

            // Both checks run before any assignment, so a rejected request leaves the holder
            // unchanged. When Address is null, every address field is overwritten with null rather
            // than kept.
            holder.Street = parameters.Address?.Street;
            holder.AddressComplement = parameters.Address?.Complement;
            holder.District = parameters.Address?.District;
            holder.StateCode = parameters.Address?.StateCode;
            holder.ZipCode = parameters.Address?.ZipCode;
            holder.Country = parameters.Address?.Country;
            holder.City = parameters.Address?.City;
            holder.AddressNumber = parameters.Address?.Number;
            // Identification, social-security numbers and CEI/CAEPF are copied as given, so
            // omitted values clear the stored ones.
            holder.Identification = parameters.Identification;
            holder.IdentificationType = parameters.IdentificationType;
            holder.IdentificationExpediter = parameters.IdentificationExpediter;
            holder.IdentificationFederativeUnit = parameters.IdentificationFederativeUnit;
            holder.Nis = parameters.Nis;
            holder.Cei = parameters.Cei;
            holder.Caepf = parameters.Caepf;
        }

        /// <summary>
        /// The related-transaction status is nested inside the main status model, and only when
        /// both exist.
        /// </summary>
        protected override BrazilOrderParameters GetOrderParameters(BrazilOrder order)
        {
            // NorletraPSBio status and report are exposed only once a data blob id is stored. The
            // CPF-exists report depends on its own blob id.
            var model = new BrazilOrderParameters()
            {
                NorletraPSBioStatusModel = order.NorletraPSBioDataBlobId != null ? getStatusModel(order.NorletraPSBioTcn, order.NorletraPSBioStatus, order.NorletraPSBioOperation) : null,
                NorletraPSBioReport = order.NorletraPSBioDataBlobId != null ? mc.GetNorletraPSBioReportFileModel(order) : null,
                NorletraPSBioCpfExistsReport = order.NorletraPSBioCpfExistsDataBlobId != null ? mc.GetNorletraPSbioCpfExistsReportFileModel(order) : null,
                HolderHasCnh = order.HolderHasCnh,
                DataValidResponseType = order.DataValidResponseType
            };
            // Needs a non-null main model and a non-empty related TCN; otherwise
            // RelatedTransaction keeps the default the model's initializer gives it.
            if (model.NorletraPSBioStatusModel != null && !string.IsNullOrEmpty(order.NorletraPSBioRelatedTransactionTcn))
                model.NorletraPSBioStatusModel.RelatedTransaction = getStatusModel(order.NorletraPSBioRelatedTransactionTcn, order.NorletraPSBioRelatedTransactionStatus, order.NorletraPSBioRelatedTransactionOperation);
            return model;
        }

        /// <summary>
        /// A null status still yields a model that carries only the TCN and operation, with
        /// ConfirmedFraud false and every status field null.
        /// </summary>
        private Api.NorletraPSBio.NorletraPSBioStatusModel getStatusModel(string tcn, Site.NorletraPSBioStatusModel status, NorletraPSBioOperationTypes? operation)
        {
            return new Api.NorletraPSBio.NorletraPSBioStatusModel()
            {
                LocalStatus = status?.LocalStatus,
                PsbioStatus = status?.PsbioStatus,
                CacheStatus = status?.CacheStatus,
                Tcn = tcn,
                Operation = operation,
                Status = status?.ToBiometricCollectionStatus(),
                ConfirmedFraud = status?.ConfirmedFraud ?? false,
            };
        }

        /// <summary>
        /// Maps only identity and organization fields; address data is left out of these
        /// parameters.
        /// </summary>
        protected override BrazilHolderParameters GetHolderParameters(BrazilHolder holder) => new BrazilHolderParameters()
        {
            Name = holder.Name,
            Cpf = holder.Cpf,
            Identification = holder.Identification,
            IdentificationType = holder.IdentificationType,
            IdentificationExpediter = holder.IdentificationExpediter,
            IdentificationFederativeUnit = holder.IdentificationFederativeUnit,
            Nis = holder.Nis,
            Cei = holder.Cei,
            Caepf = holder.Caepf,
            OrganizationName = holder.OrganizationName,
            OrganizationIdentifier = holder.OrganizationIdentifier
        };

        /// <summary>
        /// Builds PKI Brazil certificate parameters from the order, trimming string fields and
        /// fixing Country to "BR". The CPF is taken from the holder's Identifier, not from its Cpf
        /// field.
        /// </summary>
        protected override async Task<CertificateParameters> GetOrderCertificateParametersAsync(BrazilOrder order)
        {
            var parameters = new PkiBrazilCertificateParameters()
            {
                EmailAddress = order.Holder.EmailAddress?.Trim(),
                BirthDate = order.Holder.BirthDate,
                Country = "BR",
                Cpf = order.Holder.Identifier?.Trim(),
                Name = order.TypedHolder.Name?.Trim(),
                AppendIdentifierToCommonName = order.TypedCertificateType.AppendIdentifierToCommonName,
                Cnpj = order.Holder.OrganizationIdentifier?.Trim(),
                CompanyName = order.Holder.OrganizationName?.Trim(),
                Organization = order.TypedCertificateType.DNOrganization?.Trim(),
                Nis = order.TypedHolder.Nis,
                // SERPRO só permite NIS e CAEPF, ou NIS e CEI, jamais os três. 
                // Caso o holder tenha CEI e CAEPF(que é um CEI de 14 dígitos cujos 2 últimos indicam que é obra de construção civil---OBRA!!!), enviamos só o CAEPF
                Cei = !string.IsNullOrEmpty(order.TypedHolder.Caepf) ? order.TypedHolder.Caepf.Substring(0, Math.Min(12,order.TypedHolder.Caepf.Length)) : order.TypedHolder.Cei,
            };

            // RG fields are filled only for the Rg identification type, and only while the
            // identification field mode is not Disabled. Other identification types add no RG
            // data.
            if (order.TypedHolder.IdentificationType == BrazilIdentificationTypes.Rg && orderConfig.Value.BrazilIdentificationFieldMode != FieldModes.Disabled)
            {
                parameters.RGNumero = order.TypedHolder.Identification?.Trim();
                parameters.RGEmissor = order.TypedHolder.IdentificationExpediter?.Trim();
                parameters.RGEmissorUF = order.TypedHolder.IdentificationFederativeUnit?.Trim();
            }

            // The list follows the order of the certificate type's configured entries. For
            // example, [Constant "A", IssueType, RAID] gives ["A", issue string, RA CNPJ]. The
            // list is assigned even when empty.
            var organizationalUnits = new List<string>();
            if (order.TypedCertificateType.OrganizationalUnits?.Any() == true)
            {
                foreach (var organizationalUnit in order.TypedCertificateType.OrganizationalUnits)
                {
                    switch (organizationalUnit.Type)
                    {
                        case BrazilOrganizationalUnitFieldTypes.IssueType:
                            organizationalUnits.Add(order.IssueType.ToRfbString());
                            break;

                        case BrazilOrganizationalUnitFieldTypes.RAID:
                            // Uses the CNPJ of the registration authority that owns the order, not
                            // the holder's CNPJ.
                            organizationalUnits.Add(order.RegistrationAuthority.Cnpj.Trim());
                            break;

                        case BrazilOrganizationalUnitFieldTypes.Constant:
                            // A Constant entry with no value throws MissingOuValue and stops
                            // parameter building for the whole order.
                            if (string.IsNullOrEmpty(organizationalUnit.Value))
                                throw new ApiException(ErrorCodes.MissingOuValue, "Brazil organizational field must have a value");
                            organizationalUnits.Add(organizationalUnit.Value);
                            break;

                        case BrazilOrganizationalUnitFieldTypes.EntityName:
                            // Makes one remote CA lookup per EntityName entry and adds the CA
                            // certificate's subject common name.
                            var c = await ampliaService.GetCAAsync(ampliaHelperService.GetAmpliaCaId(order.RegistrationAuthority.CertificationAuthority).Value);
                            organizationalUnits.Add(c.Certificate.SubjectName.CommonName?.Trim());
                            break;

                        case BrazilOrganizationalUnitFieldTypes.Annotation:
                            // An empty annotation adds nothing, so the resulting list can be
                            // shorter than the configured entries.
                            if (!string.IsNullOrEmpty(order.TypedHolder.Annotation))
                                organizationalUnits.Add(order.TypedHolder.Annotation.Trim());
                            break;

                        default:
                            // Any enum value not handled above throws rather than being skipped.
                            throw new ArgumentException($"Unexpected BrazilOrganizationalUnitFieldTypes {organizationalUnit.Type}");
                    }
                }
            }
            parameters.OrganizationalUnits = organizationalUnits;

            // Locality is set only when the certificate type asks for it; otherwise it stays
            // unset.
            if (order.TypedCertificateType.AppendLocality)
                parameters.Locality = order.Holder.City?.Trim();

            // AppendSigla passes the holder's state code through GetStateName, and
            // AppendCodigoIBGE sends the stored state code as is. Any other value leaves StateName
            // unset.
            switch (order.TypedCertificateType.AppendStateNameType)
            {
                case AppendStateNameTypes.AppendSigla:
                    parameters.StateName = this.GetStateName(order.Holder.StateCode)?.Trim();
                    break;
                case AppendStateNameTypes.AppendCodigoIBGE:
                    parameters.StateName = order.Holder.StateCode?.Trim();
                    break;
            }

            return parameters;
        }

        /// <summary>
        /// Organizational orders (OrganizationValidated only) start with the company name and
        /// formatted CNPJ. The person rows then use the "responsável" labels. A missing CNPJ shows
        /// as null instead of being formatted.
        /// </summary>
        public override List<NameValue> GetHolderInfo(BrazilOrder order)
        {
            var isOrganizational = order.TypedCertificateType.BrazilType == PkiBrazilCertificateTypes.OrganizationValidated;
            var list = new List<NameValue>();
            if (isOrganizational)
            {
                list.AddRange(new List<NameValue>()
                {
                    new NameValue("Nome da empresa", order.Holder.OrganizationName),
                    new NameValue("CNPJ", !string.IsNullOrEmpty(order.Holder.OrganizationIdentifier) ? Util.FormatCnpj(order.Holder.OrganizationIdentifier) : null)
                });
            }
            list.AddRange(new List<NameValue>()
            {
                new NameValue(isOrganizational ? "Nome do responsável" : "Nome", order.Holder.Name),
                new NameValue(isOrganizational ? "CPF do responsável" : "CPF", Util.FormatCpf(order.TypedHolder.Cpf)),
            });
            return list;
        }

        /// <summary>
        /// Each inner list is one display row, so fields grouped in the same list, such as address
        /// parts, appear together. The organization rows come first, then name, CPF and birth date.
        /// The identification row is optional, and contact data comes last.
        /// </summary>
        public override List<List<NameValue>> GetDocumentHolderInfo(BrazilOrder order)
        {
            var isOrganizational = order.TypedCertificateType.BrazilType == PkiBrazilCertificateTypes.OrganizationValidated;
            var list = new List<List<NameValue>>();
            if (isOrganizational)
            {
                list.AddRange(new List<List<NameValue>>()
                {
                    new List<NameValue>() { new NameValue("Nome da empresa", order.Holder.OrganizationName) },
                    new List<NameValue>() { new NameValue("CNPJ", !string.IsNullOrEmpty(order.Holder.OrganizationIdentifier) ? Util.FormatCnpj(order.Holder.OrganizationIdentifier) : null) },
                });
            }
            list.AddRange(
            [
                [new NameValue(isOrganizational ? "Nome do responsável" : "Nome", order.Holder.Name)],
                [new NameValue(isOrganizational ? "CPF do responsável" : "CPF", Util.FormatCpf(order.TypedHolder.Cpf))],
                [new NameValue("Data de nascimento", order.Holder.BirthDate.Date.ToShortDateString())]
            ]);
            // The RG/expediter/UF row appears only when an identification number is stored.
            if (!string.IsNullOrEmpty(order.TypedHolder.Identification))
            {
                list.AddRange(new List<List<NameValue>>()
                {
                    new List<NameValue>() {
                        new NameValue("RG/Passaporte/RNE", order.TypedHolder.Identification),
                        new NameValue("Órgão expedidor", order.TypedHolder.IdentificationExpediter),
                        new NameValue("UF", order.TypedHolder.IdentificationFederativeUnit),
                    }
                });
            }
            list.AddRange(new List<List<NameValue>>()
            {
                new List<NameValue>() { new NameValue("NIS (PIS/PASEP/CI)", order.TypedHolder.Nis) },
                new List<NameValue>() { new NameValue("CEI", order.TypedHolder.Cei) },
                new List<NameValue>() { new NameValue("CAEPF", order.TypedHolder.Caepf) },
                new List<NameValue>() { new NameValue("Logradouro", order.TypedHolder.Street), new NameValue("Nº", order.TypedHolder.AddressNumber), new NameValue("Complemento", order.TypedHolder.AddressComplement) },
                new List<NameValue>() { new NameValue("Bairro", order.TypedHolder.District), new NameValue("Cidade/UF", order.TypedHolder.City + "/" + order.TypedHolder.StateCode), new NameValue("Código postal", order.TypedHolder.FormattedZipCode) },
                new List<NameValue>() { new NameValue("E-mail", order.Holder.EmailAddress) },
                new List<NameValue>() { new NameValue("Telefone", order.Holder.FormattedPhone) }
            });
            return list;
        }

        public override string GetHolderIdentifierWithLabel(BrazilOrder order) => $"CPF: {Util.FormatCpf(order.TypedHolder.Cpf)}";

        /// <summary>
        /// Copies the same address, identification and CEI/CAEPF fields that UpdateHolderParameters
        /// sets. Name, CPF and e-mail of the target holder are left untouched.
        /// </summary>
        public override void ReuseHolderParameters(BrazilHolder holder, BrazilHolder reusedHolder)
        {
            holder.Street = reusedHolder.Street;
            holder.AddressComplement = reusedHolder.AddressComplement;
            holder.District = reusedHolder.District;
            holder.StateCode = reusedHolder.StateCode;
            holder.ZipCode = reusedHolder.ZipCode;
            holder.Country = reusedHolder.Country;
            holder.City = reusedHolder.City;
            holder.AddressNumber = reusedHolder.AddressNumber;
            holder.Identification = reusedHolder.Identification;
            holder.IdentificationType = reusedHolder.IdentificationType;
            holder.IdentificationExpediter = reusedHolder.IdentificationExpediter;
            holder.IdentificationFederativeUnit = reusedHolder.IdentificationFederativeUnit;
            holder.Nis = reusedHolder.Nis;
            holder.Cei = reusedHolder.Cei;
            holder.Caepf = reusedHolder.Caepf;
        }

        public override string GetCertificateTypeDenominator(BrazilOrder order)
        {
            return order.Type.Name;
        }

        /// <summary>
        /// Throws MandatoryFieldMissing when no Brazil parameters are given; otherwise it
        /// overwrites all six Brazil settings of the certificate type.
        /// </summary>
        public override void UpdateCertificateType(BrazilCertificateType certificateType, Api.CertificateTypes.CertificateTypeBaseRequest request)
        {
            if (request.BrazilParameters == null)
                throw new ApiException(ErrorCodes.MandatoryFieldMissing, "BrazilParameterss is required");

            certificateType.BrazilType = request.BrazilParameters.Type;
            certificateType.AppendIdentifierToCommonName = request.BrazilParameters.AppendIdentifierToCommonName;
            certificateType.DNOrganization = request.BrazilParameters.DNOrganization;
            certificateType.OrganizationalUnits = request.BrazilParameters.OrganizationalUnits;
            certificateType.AppendLocality = request.BrazilParameters.AppendLocality;
            certificateType.AppendStateNameType = request.BrazilParameters.AppendStateNameType;
        }

        /// <summary>
        /// The returned order holds only name, CPF and annotation, with no address or
        /// identification data.
        /// </summary>
        public override Order CreatePreApprovedOrder(BrazilCertificateType certificateType, CreatePreApprovedOrderBrazilParameters request, BusinessService business)
        {

            // Runs before anything is built, so validation errors already added to business come
            // into effect before the order object exists.
            business.EnsureValidModel();

            return new BrazilOrder()
            {
                Holder = new BrazilHolder()
                {
                    FullName = request.Name,
                    Cpf = request.Cpf,
                    Annotation = request.Annotation,
                }
            };
        }

        /// <summary>
        /// Counts any Brazil type other than PersonValidated as organizational. GetHolderInfo and
        /// GetDocumentHolderInfo, by contrast, test for OrganizationValidated only.
        /// </summary>
        protected override bool IsOrganizational(BrazilOrder order) => (order.Type as BrazilCertificateType).BrazilType != PkiBrazilCertificateTypes.PersonValidated;
        public override string GetSubjectIdentifierLabel(BrazilOrder order) => IsOrganizational(order) ? "CNPJ" : "CPF";
        /// <summary>
        /// Organizational orders show the formatted CNPJ from the organization identifier, and
        /// others show the formatted CPF from the holder's Identifier.
        /// </summary>
        public override string GetSubjectIdentifier(BrazilOrder order) => IsOrganizational(order) ? Util.FormatCnpj(order.Holder.OrganizationIdentifier) : Util.FormatCpf(order.TypedHolder.Identifier);
    }
}
