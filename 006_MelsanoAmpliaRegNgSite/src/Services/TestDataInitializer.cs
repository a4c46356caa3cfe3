/*
 * Seeds a test certification authority, registration authority and service place for a given
 * Amplia CA id when none exist, then adds certificate types, holder types and the links between
 * them for each enabled certificate format. InitAsync drives the run: it needs at least one user
 * in the database, builds entities on the shared AppDbContext, and calls private Brazil and
 * Paraguay helpers that return holder types and unsaved certificate type objects for each key
 * media. InitAsync itself saves only once, at the end, so an exception thrown by a helper stops
 * the run before that save. Holder types are looked up by name across the whole database and
 * reused, while certificate types are skipped when the authority already has one with the same
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;
using Roles = Melsano.AmpliaRegNg.Api.Roles;

namespace Melsano.AmpliaRegNg.Site.Services
{
    /// <summary>
    /// Keeps no state beyond the injected services; everything it builds goes into the injected
    /// context's change tracker until InitAsync saves.
    /// </summary>
    public class TestDataInitializer
    {
        /// <summary>
        /// Shared by InitAsync and every helper; holder-type lookups query the database through it,
        /// so entities added but not yet saved are not found by those queries.
        /// </summary>
        private readonly AppDbContext dbContext;
        private readonly IFlavourService flavourService;
        private readonly SubscriptionAccessService subscriptionAccessService;
        /// <summary>
        /// Supplies AdditionalCertificateFormatsList, which is merged with the flavour's enabled
        /// formats to pick which formats get certificate types.
        /// </summary>
        private readonly IOptions<OrderConfig> orderConfig;
        /// <summary>
        /// Used only to record a CertificateTypeCreation event for each certificate type created.
        /// </summary>
        private readonly EntitiesRepository entitiesRepository;

        public TestDataInitializer(AppDbContext dbContext, 
            IFlavourService flavourService,
            SubscriptionAccessService subscriptionAccessService,
            IOptions<OrderConfig> orderConfig,
            EntitiesRepository entitiesRepository)
        {
            this.dbContext = dbContext;
            this.flavourService = flavourService;
            this.subscriptionAccessService = subscriptionAccessService;
            this.flavourService = flavourService;
            this.orderConfig = orderConfig;
            this.entitiesRepository = entitiesRepository;
        }

        /// <summary>
        /// Returns the registration authority whose certification authority carries ampliaCAId,
        /// creating the whole CA, RA and service place chain when it is missing. The Include loads
        /// CertificationAuthority for an existing authority, which later new certificate types are
        /// attached to.
        /// </summary>
        public async Task<RegistrationAuthority> InitAsync(Guid ampliaCAId)
        {
            var registrationAuthority = dbContext.RegistrationAuthorities
                .Include(ra => ra.CertificationAuthority)
                .FirstOrDefault(ra => ra.CertificationAuthority.AmpliaCaId == ampliaCAId);
            
            // The query has no ordering, so whichever user row the database returns first is used.
            // The cast at the event step also requires that user to be an Agent.
            var user = await dbContext.Users
                .FirstOrDefaultAsync() ?? throw new Exception("Database without users. Please run site, create the first user and then run init data command again");

            // An existing authority is reused unchanged, and only missing certificate types are
            // added to it.
            if (registrationAuthority == null)
            {
                // Picks a number above every existing CA, RA and service place count so the
                // generated names don't repeat current counts. For example, 2 RAs, 3 CAs and 1
                // service place give 1 + 3 = 4, so the names become "CA 04", "RA 04" and "SP 04".
                // D2 pads to two digits only, so 100 or more prints in full.
                var entityIndex = 1 + Math.Max(
                    dbContext.RegistrationAuthorities.Count(),
                    Math.Max(dbContext.CertificationAuthorities.Count(), dbContext.ServicePlaces.Count())
                );
                
                // The same representative and responsible objects are attached to both the CA and
                // the RA, and the responsible also to the service place, so each is stored once
                // and shared.
                var legalRepresentant = new LegalRepresentant
                {
                    Id = Guid.NewGuid(),
                    Name = "Ana Alves",
                    Identifier = "95341349024",
                    BirthDate = DateTime.Now,
                    Phone = "+55061912345698",
                    EmailAddress = "ana.alves@testca.example",
                    Responsability = "Tem",
                    Identification = "9684",
                    IdentificationExpediter = "MD",
                    IdentificationFederativeUnit = "DF"
                };
                dbContext.LegalRepresentants.Add(legalRepresentant);

                var responsible = new Entities.Responsible
                { 
                    Id = Guid.NewGuid(),
                    Name = "Bruno Barros",
                    Identifier = "23641554012",
                    BirthDate = DateTime.Now,
                    Phone = "+55061912345698",
                    EmailAddress = "bruno.barros@testca.example"
                };
                dbContext.Responsibles.Add(responsible);

                // This contact is not set on the CA here; it is only passed to the subscription
                // access service.
                var techResp = new ContactRequest
                {
                    Phone = "+55061912345698",
                    EmailAddress = "carla.campos@testca.example"
                };
                // StateCode uses the first key of the flavour's States, so an empty States
                // collection makes First throw. The CA and RA share one Cnpj but get different zip
                // codes and index-based names.
                var certificationAuthority = new CertificationAuthority
                {
                    Id = Guid.NewGuid(),
                    CorporateName = $"CA {entityIndex:D2} S.A.",
                    LegalRepresentant = legalRepresentant,
                    Responsible = responsible,
                    Name = $"CA {entityIndex:D2}",
                    Cnpj = "20658903000171",
                    EmailAddress = $"ca{entityIndex:D2}@testca.example",
                    Phone = "+55061912345678",
                    Country = "Brazil",
                    ZipCode = "70706006",
                    Street = "Rua dos anjos",
                    AddressNumber = "10",
                    District = "Asa Norte",
                    City = "Brasilia",
                    StateCode = flavourService.States.First().Key,
                    ProcessNumber = "1",
                    DispatchDate = DateTime.Now,
                    Status = SubscriptionStatus.Active,
                    CreationDate = DateTimeOffset.Now,
                    UpdateDate = DateTimeOffset.Now,
                    AmpliaCaId = ampliaCAId,
                };
                // Gives the chosen user the Administrator role on the new CA through the
                // subscription access service, together with the technical contact.
                await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(user,
                    certificationAuthority,
                    new List<Roles> { Roles.Administrator },
                    false,            
                    techResp, false);
                dbContext.CertificationAuthorities.Add(certificationAuthority);
                
                var raTechResp = new ContactRequest
                {
                    Phone = "+55061912345698",
                    EmailAddress = "diego.duarte@testca.example"
                };
                // The RA points to the CA created just above through its CertificationAuthority
                // navigation, not through an id.
                registrationAuthority = new RegistrationAuthority
                {
                    Id = Guid.NewGuid(),
                    CorporateName = $"RA {entityIndex:D2} S.A.",
                    LegalRepresentant = legalRepresentant,
                    Responsible = responsible,
                    Name = $"RA {entityIndex:D2}",
                    Cnpj = "20658903000171",
                    EmailAddress = $"ra{entityIndex:D2}@testca.example",
                    Phone = "+55061912345678",
                    Country = "Brazil",
                    ZipCode = "70706007",
                    Street = "Rua dos anjos",
                    AddressNumber = "10",
                    District = "Asa Norte",
                    City = "Brasilia",
                    StateCode = flavourService.States.First().Key,
                    ProcessNumber = "1",
                    DispatchDate = DateTime.Now,
                    Status = SubscriptionStatus.Active,
                    CreationDate = DateTimeOffset.Now,
                    UpdateDate = DateTimeOffset.Now,
                    CertificationAuthority = certificationAuthority,
                };
                await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(user,
                    registrationAuthority,
                    new List<Roles> { Roles.Administrator },
                    false,            
                    raTechResp, false);
                dbContext.RegistrationAuthorities.Add(registrationAuthority);

                // The service place hangs off the new RA and uses fixed coordinates; unlike the CA
                // and RA, no Id is assigned here.
                var servicePlace = new ServicePlace
                {
                    RegistrationAuthority = registrationAuthority,
                    Type = ServicePlaceTypes.CertificateDesk,
                    Name = $"SP {entityIndex:D2}",
                    CorporateName = $"SP {entityIndex:D2} S.A.",
                    AmbientType = ServicePlaceAmbientTypes.Fixed,
                    EmailAddress = $"sp{entityIndex:D2}@testca.example",
                    Phone = "+55061912345678",
                    Country = "Brazil",
                    ZipCode = "70706007",
                    Street = "Rua dos anjos",
                    AddressNumber = "10",
                    District = "Asa Norte",
                    City = "Brasilia",
                    StateCode = flavourService.States.First().Key,
                    Latitude = -15.7585430,
                    Longitude = -47.8872990,
                    Responsible = responsible,
                    Status = SubscriptionStatus.Active,
                    CreationDate = DateTimeOffset.Now,
                    UpdateDate = DateTimeOffset.Now
                };
                dbContext.ServicePlaces.Add(servicePlace);       
            }

            // Loaded once, before any type is added, so the name check below sees only types
            // already saved for this authority and not those created in this run.
            var caExistingTypes = await dbContext.CertificateTypes
                .Where(t => t.CertificationAuthorityId == registrationAuthority.CertificationAuthorityId)
                .ToListAsync();

            Dictionary<BrazilHolderTypes, HolderType> brHolderTypeDict;
            
            Dictionary<ParaguayHolderTypes, HolderType> pyHolderTypeDict;

            // Merges the flavour's formats with the configured extra formats. Distinct makes each
            // format run once, which matters because the holder-type helpers look only in the
            // database and would add a second copy of an unsaved holder type if a format repeated.
            // Any format other than Brazil or Paraguay throws NotSupportedException.
            foreach (CertificateFormats format in flavourService.EnabledCertificateFormats.Concat(orderConfig.Value.AdditionalCertificateFormatsList).Distinct())
            {
                // Reset for each format, so only the map for the current format is filled and the
                // other stays empty.
                brHolderTypeDict = new Dictionary<BrazilHolderTypes, HolderType>();
                pyHolderTypeDict = new Dictionary<ParaguayHolderTypes, HolderType>();
                switch (format)
                {
                    case CertificateFormats.Brazil: brHolderTypeDict = await createOrGetBrazilHolderTypesAsync(); break;
                    case CertificateFormats.Paraguay: pyHolderTypeDict = await createOrGetParaguayHolderTypesAsync(); break;
                    default: throw new NotSupportedException();
                }

                // Every KeyMediaTypes value is visited; the Brazil helper knows only Disco, Token
                // and Nuvem and throws for any other value.
                var keyMediaTypes = Enum.GetValues(typeof(KeyMediaTypes)).Cast<KeyMediaTypes>();
                foreach (var keyMediaType in keyMediaTypes)
                {
                    List<CertificateType> types;
                    switch (format)
                    {
                        case CertificateFormats.Brazil: types = getBrazilCertificateTypes(keyMediaType); break;
                        case CertificateFormats.Paraguay: types = getParaguayCertificateTypes(keyMediaType); break;
                        default: throw new NotSupportedException();
                    }
                    foreach (var type in types)
                    {
                        //!!! Does not create type if a type with the same name already exists !!!
                        if (!caExistingTypes.Any(t => t.Name.Equals(type.Name,
                            StringComparison.OrdinalIgnoreCase)))
                        {
                            // The helpers leave Id, authority, key media and dates unset, so they
                            // are filled here only for types that will actually be added.
                            type.Id = Guid.NewGuid();
                            type.CertificationAuthority = registrationAuthority.CertificationAuthority;
                            type.KeyMediaType = keyMediaType;
                            type.CreationDate = DateTimeOffset.Now;
                            type.DocumentsStepEnabled = true;
                            dbContext.CertificateTypes.Add(type);
                            switch (format)
                            {
                                case CertificateFormats.Brazil:
                                    // Links the new type to every Brazil holder type in the map,
                                    // which is currently only Person.
                                    foreach (BrazilHolderTypes kv in
                                        Enum.GetValues(typeof(BrazilHolderTypes)).Cast<BrazilHolderTypes>())
                                    {
                                        if (brHolderTypeDict.TryGetValue(kv, out var brHolderType) &&
                                            brHolderType != null)
                                        {
                                            var allowedHolderType = new AllowedHolderType
                                            {
                                                Id = Guid.NewGuid(),
                                                CertificateType = type,
                                                HolderType = brHolderType
                                            };
                                            dbContext.AllowedHolderTypes.Add(allowedHolderType);
                                        }
                                    }
                                    break;
                                case CertificateFormats.Paraguay:
                                    foreach (var kv in Enum.GetValues(typeof(ParaguayHolderTypes)).Cast<ParaguayHolderTypes>())
                                    {
                                        var allow = false;
                                        // The cast holds because the Paraguay helper builds only
                                        // ParaguayCertificateType objects. FirmaPersonaFisica is
                                        // allowed only for PersonaFisica off Disco, the two
                                        // Sigillo kinds for every holder except PersonaFisica, and
                                        // any other kind for all four holder types. For example, a
                                        // SigilloTributos type gets EmpresaUnipersonal,
                                        // EntidadPublica and EntidadPrivada links.
                                        switch (((ParaguayCertificateType)type).ParaguayType)
                                        {
                                            case PkiParaguayCertificateTypes.FirmaPersonaFisica:
                                                allow = kv == ParaguayHolderTypes.PersonaFisica && keyMediaType != KeyMediaTypes.Disco;
                                                break;
                                            case PkiParaguayCertificateTypes.SigilloFuncionarioPublico:
                                                allow = kv != ParaguayHolderTypes.PersonaFisica;
                                                break;
                                            case PkiParaguayCertificateTypes.SigilloTributos:
                                                allow = kv != ParaguayHolderTypes.PersonaFisica;
                                                break;
                                            default:
                                                allow = true;
                                                break;
                                        }
                                        if (allow &&
                                            pyHolderTypeDict.TryGetValue(kv, out var pyHolderType) &&
                                            pyHolderType != null)
                                        {
                                            var allowedHolderType = new AllowedHolderType
                                            {
                                                Id = Guid.NewGuid(),
                                                CertificateType = type,
                                                HolderType = pyHolderType
                                            };
                                            dbContext.AllowedHolderTypes.Add(allowedHolderType);
                                        }
                                    }                                    
                                break;
                                default: throw new NotSupportedException();
                            }
                            // Records one creation event per new type, attributed to the chosen
                            // user; skipped types get no event and no holder links.
                            entitiesRepository.AddEvent((Agent)user, EventTypes.CertificateTypeCreation, type);
                        }
                    }
                }
            }
            // The single save for everything added in this call: authorities, service place,
            // holder types, certificate types and links.
            await dbContext.SaveChangesAsync();

            return registrationAuthority;
        }
        /// <summary>
        /// For each Brazil holder enum value, finds a holder type by exact name or creates one with
        /// its document lists. New ones are only added to the context, so they are reachable in
        /// this run only through the returned map.
        /// </summary>
        private async Task<Dictionary<BrazilHolderTypes, HolderType>> createOrGetBrazilHolderTypesAsync()
        {
            var holderTypes = new Dictionary<BrazilHolderTypes, HolderType>();
            var brHolderTypes = Enum.GetValues(typeof(BrazilHolderTypes)).Cast<BrazilHolderTypes>();
            foreach (var brHolderType in brHolderTypes)
            {
                var holderTypeName = getBrazilHolderTypeName(brHolderType);
                var holderType = await dbContext.HolderTypes.Where(ht => ht.Name == holderTypeName)
                    .FirstOrDefaultAsync();
                if (holderType == null)
                {
                    holderType = new HolderType
                    {
                        Id = Guid.NewGuid(),
                        Name = holderTypeName,
                        RequiredDocumentTypes = getBrazilRequiredDocumentTypes(brHolderType),
                        OptionalDocumentTypes = getBrazilOptionalDocumentTypes(brHolderType)
                    };
                    dbContext.HolderTypes.Add(holderType);
                }
                holderTypes.Add(brHolderType, holderType);
            }
            return holderTypes;
        }
        /// <summary>
        /// Only Person is handled; any other value throws NotSupportedException.
        /// </summary>
        private List<HolderFileTypes> getBrazilRequiredDocumentTypes(BrazilHolderTypes holderType)
        {
            switch (holderType)
            {
                case BrazilHolderTypes.Person: return new List<HolderFileTypes> { HolderFileTypes.IdentificationDocument };
                default: throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Lists the documents a Person holder may attach without being required to.
        /// </summary>
        private List<HolderFileTypes> getBrazilOptionalDocumentTypes(BrazilHolderTypes holderType)
        {
            switch (holderType)
            {
                case BrazilHolderTypes.Person: return new List<HolderFileTypes>
                {
                    HolderFileTypes.AuthorizationFormModel,
                    HolderFileTypes.CPFDocument,
                    HolderFileTypes.ProofOfResidenceDocument,
                    HolderFileTypes.TituloEleitor,
                    HolderFileTypes.DocumentoPix
                };
                default: throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Gives the name that holder types are matched on in the database, so changing it makes
        /// the next run create a new holder type instead of reusing the old one.
        /// </summary>
        private string getBrazilHolderTypeName(BrazilHolderTypes holderType)
        {
            switch (holderType)
            {
                case BrazilHolderTypes.Person: return "Pessoa física";
                default: throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Returns exactly one type for each key media: Disco gives "A1" with a single validity
        /// option of 1, Token gives "A3" with option 3 that can be issued by an agent before
        /// approval, and Nuvem gives "A3 em nuvem" with option 3. A3 and A3 em nuvem share one
        /// policy OID.
        /// </summary>
        private List<CertificateType> getBrazilCertificateTypes(KeyMediaTypes keyMediaType)
        {
            var t = new List<CertificateType>();
            BrazilCertificateType type;
            switch (keyMediaType)
            {
                case KeyMediaTypes.Disco:
                    type = new BrazilCertificateType
                    {
                        Name = "A1",
                        ValidityOptions = new() { new(1) },
                        PolicyOid = "2.16.76.1.2.1.62",
                        PolicyStatementUrl = "https://ca-brasil.example/wp-content/uploads/2021/11/PC-A1-RFB_v3.0.pdf"
                    };
                    break;
                case KeyMediaTypes.Token:
                    type = new BrazilCertificateType
                    {
                        Name = "A3",
                        ValidityOptions = new() { new(3) },
                        PolicyOid = "2.16.76.1.2.3.62",
                        PolicyStatementUrl = "https://ca-brasil.example/wp-content/uploads/2021/11/PC-A3-RFB_v3.0.pdf",
                        CanIssueByAgentBeforeApproval = true
                    };
                    break;
                case KeyMediaTypes.Nuvem:
                    type = new BrazilCertificateType
                    {
                        Name = "A3 em nuvem",
                        ValidityOptions = new() { new(3) },
                        PolicyOid = "2.16.76.1.2.3.62",
                        PolicyStatementUrl = "https://ca-brasil.example/wp-content/uploads/2021/11/PC-A3-RFB_v3.0.pdf"
                    };
                    break;
                default:
                    throw new NotSupportedException();
            }
            // Applied after the switch, so all three Brazil types have the photo step enabled.
            type.PhotoStepEnabled = true;
            t.Add(type);
            return t;
        }
        /// <summary>
        /// Works like the Brazil counterpart but sets only required documents, leaving
        /// OptionalDocumentTypes unset.
        /// </summary>
        private async Task<Dictionary<ParaguayHolderTypes, HolderType>> createOrGetParaguayHolderTypesAsync()
        {
            var holderTypes = new Dictionary<ParaguayHolderTypes, HolderType>();
            var brHolderTypes = Enum.GetValues(typeof(ParaguayHolderTypes)).Cast<ParaguayHolderTypes>();
            foreach (var brHolderType in brHolderTypes)
            {
                var holderTypeName = getParaguayHolderTypeName(brHolderType);
                var holderType = await dbContext.HolderTypes.Where(ht => ht.Name == holderTypeName)
                    .FirstOrDefaultAsync();
                if (holderType == null)
                {
                    holderType = new HolderType
                    {
                        Id = Guid.NewGuid(),
                        Name = holderTypeName,
                        RequiredDocumentTypes = getParaguayRequiredDocumentTypes(brHolderType),
                    };
                    dbContext.HolderTypes.Add(holderType);
                }
                holderTypes.Add(brHolderType, holderType);

            }
            return holderTypes;
        }
        /// <summary>
        /// Builds one type for each PkiParaguayCertificateTypes value except FirmaPersonaFisica on
        /// Disco. The short name is "S" for SigilloFuncionarioPublico and "F" for the others,
        /// followed by the security level for this key media, so the full name is the enum name, a
        /// space and that short name. The user notice uses the seal wording for
        /// SigilloFuncionarioPublico and the signature wording otherwise, and every type shares one
        /// policy OID.
        /// </summary>
        private List<CertificateType> getParaguayCertificateTypes(KeyMediaTypes keyMediaType)
        {
            var t = new List<CertificateType>();
            foreach (var paraguayCertificateType in Enum.GetValues(typeof(PkiParaguayCertificateTypes)).Cast<PkiParaguayCertificateTypes>())
            {
                if (paraguayCertificateType != PkiParaguayCertificateTypes.FirmaPersonaFisica || keyMediaType != KeyMediaTypes.Disco)
                {
                    var securityLevel = ParaguayCertificateFormatService.GetSecurityLevel(keyMediaType);
                    var typeName = $"{(paraguayCertificateType == PkiParaguayCertificateTypes.SigilloFuncionarioPublico ? "S" : "F")}{securityLevel}";
                    var name = $"{paraguayCertificateType} {typeName}";
                    var policyUserNotice = (paraguayCertificateType == PkiParaguayCertificateTypes.SigilloFuncionarioPublico ? "certificado cualificado de sello electrónico tipo " + typeName + " sujeto a las condiciones de uso expuestas en la DPC del PCSC CALDENIA S.A." : "certificado cualificado de firma electrónica tipo " + typeName + " sujeta a las condiciones de uso expuestas en la DPC del PCSC CALDENIA S.A.");
                    var type = new ParaguayCertificateType
                    {
                        Name = name,
                        ParaguayType = paraguayCertificateType,
                        PolicyUserNotices = new List<string> { policyUserNotice },
                        PolicyOid = "1.3.6.1.4.1.55152.1.1.4",
                        PolicyStatementUrl = "https://ca-paraguay.example/repositorio-de-documentos-publicos/",
                        ValidityOptions = getParaguayValidityOptions(keyMediaType)
                    };
                    t.Add(type);
                }
            }
            return t;
        }

        /// <summary>
        /// Disco gets a single option of 1; every other key media gets options 2, 3 and 4.
        /// </summary>
        private List<Period> getParaguayValidityOptions(KeyMediaTypes keyMediaTypes)
        {
            return keyMediaTypes == KeyMediaTypes.Disco ? new List<Period> { new(1) } : new List<Period> { new(2), new(3), new(4) };
        }

        /// <summary>
        /// These names are the lookup keys for existing holder types, as in the Brazil helper.
        /// </summary>
        private string getParaguayHolderTypeName(ParaguayHolderTypes holderType)
        {
            switch (holderType)
            {
                case ParaguayHolderTypes.PersonaFisica: return "Persona fisica";
                case ParaguayHolderTypes.EmpresaUnipersonal: return "Empresa unipersonal";
                case ParaguayHolderTypes.EntidadPublica: return "Entidad pública";
                case ParaguayHolderTypes.EntidadPrivada: return "Entidad privada";

                default: throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Every holder type requires a CedulaIdentidad; the two entity kinds add their own
        /// documents and a Proxy.
        /// </summary>
        private List<HolderFileTypes> getParaguayRequiredDocumentTypes(ParaguayHolderTypes holderType)
        {
            switch (holderType)
            {
                case ParaguayHolderTypes.PersonaFisica:
                    return new List<HolderFileTypes> { HolderFileTypes.CedulaIdentidad };
                case ParaguayHolderTypes.EmpresaUnipersonal:
                    return new List<HolderFileTypes> { HolderFileTypes.CedulaIdentidad };
                case ParaguayHolderTypes.EntidadPublica:
                    return new List<HolderFileTypes>
                    {
                        HolderFileTypes.CedulaIdentidad,
                        HolderFileTypes.TituloProfesional,
                        HolderFileTypes.CertificadoMatrimonial,
                        HolderFileTypes.Proxy
                    };
                case ParaguayHolderTypes.EntidadPrivada:
                    return new List<HolderFileTypes>
                    {
                        HolderFileTypes.CedulaIdentidad,
                        HolderFileTypes.ConstitutiveTradeFile,
                        HolderFileTypes.CertificadoExencion,
                        HolderFileTypes.ActaDirectiva,
                        HolderFileTypes.Proxy
                    };
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Values start at 1, and Enum.GetValues returns them in value order. Each member needs a
        /// case in the name and document switches, or initialisation throws NotSupportedException.
        /// </summary>
        private enum BrazilHolderTypes
        {
            Person = 1
        }

        /// <summary>
        /// The order of members sets the order in which Paraguay holder types are looked up,
        /// created and linked.
        /// </summary>
        private enum ParaguayHolderTypes
        {
            PersonaFisica = 1,
            EmpresaUnipersonal = 2,
            EntidadPublica = 3,
            EntidadPrivada = 4
        }
    }
}
