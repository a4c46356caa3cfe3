/*
 * Seeds the database for one certification authority known to the Amplia service. On a first run
 * it creates a placeholder certification authority, registration authority, service place, legal
 * representative and responsible person, and gives the first stored user the GeneralManager role
 * on both new authorities. It then goes through every configured certificate format and every
 * enabled key media type, builds candidate certificate types in memory, and adds those not already
 * stored for that CA. For each added type it also adds links to the holder types it may be issued
 * to. Holder types for a format are found or created before its certificate types, because the
 * links need them, and everything is written by one SaveChangesAsync at the end of InitAsync.
 */
using Melsano.Spa.Engine;
using PkiBrazilCertificateTypes = Melsano.AmpliaRegNg.Api.PkiBrazilCertificateTypes;
using Microsoft.EntityFrameworkCore;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.Extensions.Options;
using Melsano.Amplia.Client;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.Addresses;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;
using Roles = Melsano.AmpliaRegNg.Api.Roles;

namespace Melsano.AmpliaRegNg.Site.Services
{
    /// <summary>
    /// The private helpers either build unsaved entities or query and add holder types. None of
    /// them calls SaveChangesAsync, so their work is persisted only when InitAsync saves.
    /// </summary>
    public class DataInitializer
    {
        /// <summary>
        /// Shared unit of work: every entity built here is added to this context and written
        /// together at the end of InitAsync.
        /// </summary>
        private readonly AppDbContext dbContext;
        private readonly IFlavourService flavourService;
        private readonly SubscriptionAccessService subscriptionAccessService;
        private readonly IOptions<OrderConfig> orderConfig;
        private readonly EntitiesRepository entitiesRepository;
        private readonly IAmpliaService ampliaService;
        private readonly CertificateTypeService certificateTypeService;
        /// <summary>
        /// Every CreationDate, UpdateDate, BirthDate and DispatchDate set in this class comes from
        /// this clock rather than from the system time.
        /// </summary>
        private readonly ITimeProvider timeProvider;
        /// <summary>
        /// Its CertificateFormats list decides which format-specific holder types and certificate
        /// types get seeded. A format outside the four handled cases throws NotSupportedException.
        /// </summary>
        private readonly IOptions<CertificateFormatConfig> certificateFormatConfig;
        /// <summary>
        /// Supplies the key media types to iterate for each format; each media can yield a
        /// different set of certificate types.
        /// </summary>
        private readonly KeyMediaTypeService keyMediaTypeService;

        /// <summary>
        /// Only stores the injected dependencies; no database or remote call happens until
        /// InitAsync.
        /// </summary>
        public DataInitializer(AppDbContext dbContext, IFlavourService flavourService,
            SubscriptionAccessService subscriptionAccessService, IOptions<OrderConfig> orderConfig,
            EntitiesRepository entitiesRepository, IAmpliaService ampliaService, CertificateTypeService certificateTypeService,
            ITimeProvider timeProvider, IOptions<CertificateFormatConfig> certificateFormatConfig,
            KeyMediaTypeService keyMediaTypeService)
        {
            this.dbContext = dbContext;
            this.flavourService = flavourService;
            this.subscriptionAccessService = subscriptionAccessService;
            this.flavourService = flavourService;
            this.orderConfig = orderConfig;
            this.entitiesRepository = entitiesRepository;
            this.ampliaService = ampliaService;
            this.certificateTypeService = certificateTypeService;
            this.timeProvider = timeProvider;
            this.certificateFormatConfig = certificateFormatConfig;
            this.keyMediaTypeService = keyMediaTypeService;
        }

        /// <summary>
        /// Fetches the Amplia CA by id and finds a registration authority whose certification
        /// authority has that AmpliaCaId. It creates the authority chain if there is none, then
        /// seeds certificate and holder types. A rerun for the same id, after a saved first run,
        /// reuses the stored authority and adds only types not yet stored. The RA query includes
        /// CertificationAuthority because the seeding code reads
        /// registrationAuthority.CertificationAuthority on both paths: when the RA is loaded and
        /// when it is newly built.
        /// </summary>
        public async Task<RegistrationAuthority> InitAsync(Guid ampliaCAId)
        {
            // Obter CA
            var ampliaCA = await ampliaService.GetCAAsync(ampliaCAId);

            // Entity RA
            var registrationAuthority = dbContext.RegistrationAuthorities
                .Include(ra => ra.CertificationAuthority)
                .FirstOrDefault(ra => ra.CertificationAuthority.AmpliaCaId == ampliaCAId);

            // Any one user is taken, with no ordering, as owner of the seeded authorities and as
            // author of the creation events. The check runs before the existence branch, so an
            // empty Users table stops the method even when the authority already exists.
            var user = await dbContext.Users.FirstOrDefaultAsync() ?? throw new Exception("Database without users. Please run site, create the first user and then run init data command again");

            // Only a run that finds no RA for this CA id enters this branch. Otherwise the loaded
            // RA and its CA are used as they are, and none of their fields are updated.
            if (registrationAuthority is null)
            {
                string country;
                // Maps the site flavour to the Country text stored on the CA, RA and service
                // place. Any flavour not listed falls back to Brazil.
                switch (flavourService.Flavour)
                {
                    case Melsano.AmpliaRegNg.Api.Flavours.Brazil:
                        country = "Brazil";
                        break;
                    case Melsano.AmpliaRegNg.Api.Flavours.Paraguay:
                        country = "Paraguay";
                        break;
                    case Melsano.AmpliaRegNg.Api.Flavours.CapeVerde:
                        country = "CapeVerde";
                        break;
                    default:
                        country = "Brazil";
                        break;
                }

                // Placeholder legal representative named after the chosen user. The other personal
                // fields are fixed sample values, and the birth date is today's date from the time
                // provider. The same instance is shared by the CA and the RA below.
                var legalRepresentant = new LegalRepresentant
                {
                    Id = Guid.NewGuid(),
                    Name = user.Name,
                    Identifier = "11111111111",
                    BirthDate = timeProvider.Now.Date,
                    Phone = "+5561955555555",
                    EmailAddress = "user@company.example",
                    Responsability = "Responsabilidade",
                    Identification = "0123456789",
                    IdentificationExpediter = "EX",
                    IdentificationFederativeUnit = "FU"
                };

                dbContext.LegalRepresentants.Add(legalRepresentant);

                // Placeholder responsible person, shared by the CA, the RA and the service place.
                var responsible = new Responsible
                {
                    Id = Guid.NewGuid(),
                    Name = user.Name,
                    Identifier = "11111111111",
                    BirthDate = timeProvider.Now.Date,
                    Phone = "+5561955555555",
                    EmailAddress = "user@company.example"
                };

                dbContext.Responsibles.Add(responsible);

                // Cria a CA da RA
                var contactData = new ContactData
                {
                    Phone = "+5561955555555",
                    EmailAddress = "user@company.example"
                };

                // AmpliaCaId ties this row to the Amplia CA and is the key the lookup at the top
                // of InitAsync matches on. Names come from the Amplia subject display name: a
                // subject X gives CorporateName X and Name [CA] X. The CA is created already
                // Approved. StateCode takes the first entry of the flavour's States, so that
                // collection must not be empty, because First throws on an empty sequence.
                var certificationAuthority = new CertificationAuthority
                {
                    Id = Guid.NewGuid(),
                    CorporateName = ampliaCA.SubjectDisplayName,
                    LegalRepresentant = legalRepresentant,
                    Responsible = responsible,

                    Name = "[CA] " + ampliaCA.SubjectDisplayName,
                    Cnpj = "11222333000181",
                    EmailAddress = "user@company.example",
                    Phone = "+5561955555555",
                    Country = country,
                    ZipCode = "70000000",
                    Street = "Quadra Exemplo 1 Bloco A",
                    AddressNumber = "1",
                    District = "Asa Norte",
                    City = "Brasilia",
                    StateCode = flavourService.States.First().Key,
                    ProcessNumber = "1",
                    DispatchDate = timeProvider.Now.Date,
                    Status = SubscriptionStatus.Approved,
                    CreationDate = timeProvider.Now,
                    UpdateDate = timeProvider.Now,

                    AmpliaCaId = ampliaCAId,
                };


                // Grants the seeding user the GeneralManager role on the new CA, passing the
                // placeholder contact data. This happens before the CA is added to the context,
                // and the RA below is handled in the same order.
                await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(user, certificationAuthority, [Roles.GeneralManager], false, contactData, false);

                dbContext.CertificationAuthorities.Add(certificationAuthority);

                // Cria a RA
                var reg_contactData = new ContactData
                {
                    Phone = "+5561955555555",
                    EmailAddress = "user@company.example"
                };

                // The RA repeats the CA's placeholder data with the [RA] prefix. It points to the
                // new CA through its navigation property, which is how the type-seeding code
                // reaches the CA on this path.
                registrationAuthority = new RegistrationAuthority
                {
                    Id = Guid.NewGuid(),
                    CorporateName = ampliaCA.SubjectDisplayName,
                    LegalRepresentant = legalRepresentant,
                    Responsible = responsible,

                    Name = "[RA] " + ampliaCA.SubjectDisplayName,
                    Cnpj = "11222333000181",
                    EmailAddress = "user@company.example",
                    Phone = "+5561955555555",
                    Country = country,
                    ZipCode = "70000000",
                    Street = "Quadra Exemplo 1 Bloco A",
                    AddressNumber = "1",
                    District = "Asa Norte",
                    City = "Brasilia",
                    StateCode = flavourService.States.First().Key,
                    ProcessNumber = "1",
                    DispatchDate = timeProvider.Now.Date,
                    Status = SubscriptionStatus.Approved,
                    CreationDate = timeProvider.Now,
                    UpdateDate = timeProvider.Now,

                    CertificationAuthority = certificationAuthority,
                };


                await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(user, registrationAuthority, [Roles.GeneralManager], false, reg_contactData, false);

                dbContext.RegistrationAuthorities.Add(registrationAuthority);

                // Cria Service Place correspondente
                var servicePlace = new ServicePlace
                {
                    Id = Guid.NewGuid(),
                    RegistrationAuthority = registrationAuthority,
                    Type = ServicePlaceTypes.NotAssigned,
                    Name = "[SP] " + ampliaCA.SubjectDisplayName,
                    CorporateName = ampliaCA.SubjectDisplayName,
                    AmbientType = ServicePlaceAmbientTypes.HomologationAmbient,
                    EmailAddress = "user@company.example",
                    Phone = "+5561955555555",
                    Country = country,
                    ZipCode = "70000000",
                    Street = "Quadra Exemplo 1 Bloco A",
                    AddressNumber = "1",
                    District = "Asa Norte",
                    City = "Brasilia",
                    StateCode = flavourService.States.First().Key,
                    Latitude = -15.758543,
                    Longitude = -47.887299,
                    Responsible = responsible,
                    Status = SubscriptionStatus.Approved,
                    CreationDate = timeProvider.Now,
                    UpdateDate = timeProvider.Now,
                };

                // The service place belongs to the new RA and uses NotAssigned type, the
                // homologation ambient, fixed coordinates and the shared responsible person. Like
                // the other new rows, it is only tracked here and saved at the end.
                dbContext.ServicePlaces.Add(servicePlace);
            }

            // Cria um Certificate Types e Holder Types
            var caExistingTypes = await dbContext.CertificateTypes.Where(t => t.CertificationAuthorityId == registrationAuthority.CertificationAuthorityId).ToListAsync();

            // caExistingTypes, read just above, holds this CA's certificate types as stored before
            // this call. Types added in this loop are not put into it. Each configured format gets
            // its own holder types and, for each enabled key media type, its own candidate
            // certificate types.
            foreach (var format in certificateFormatConfig.Value.CertificateFormats)
            {
                // Carrega ou cria os tipos de titular no BD
                var brHolderTypeDict = new Dictionary<BrazilHolderTypes, HolderType>();
                var pyHolderTypeDict = new Dictionary<ParaguayHolderTypes, HolderType>();
                var cbHolderTypeDict = new Dictionary<CaboVerdeHolderTypes, HolderType>();
                var sslHolderTypeDict = new Dictionary<SslHolderTypes, HolderType>();

                // Only the dictionary for the current format is filled; the other three stay
                // empty. As a result, TryGetValue in the linking code below finds holder types
                // only for the format being processed.
                switch (format)
                {
                    case CertificateFormats.BrazilStandardV2:
                        brHolderTypeDict = await createOrGetBrazilHolderTypesAsync(registrationAuthority.CertificationAuthority);
                        break;
                    case CertificateFormats.Paraguay:
                        pyHolderTypeDict = await createOrGetParaguayHolderTypesAsync(registrationAuthority.CertificationAuthority);
                        break;
                    case CertificateFormats.CaboVerde:
                        cbHolderTypeDict = await createOrGetCaboVerdeHolderTypesAsync(registrationAuthority.CertificationAuthority);
                        break;
                    case CertificateFormats.Ssl:
                        sslHolderTypeDict = await createOrGetSslHolderTypesAsync(registrationAuthority.CertificationAuthority);
                        break;
                    default:
                        throw new NotSupportedException();
                };

                // Each enabled media is passed to the format's builder. The builder may return an
                // empty list (SSL on anything but Token, Brazil on Hsm). It may also throw for
                // media it does not handle, for example Cabo Verde on a media other than Token,
                // CloudHardware, Hsm or A3SmartCloud.
                foreach (KeyMediaTypes keyMediaType in keyMediaTypeService.GetEnabledKeyMediaTypes())
                {
                    // Carrega ou cria os tipos de certificado no BD
                    var currTypes = format switch
                    {
                        CertificateFormats.BrazilStandardV2 => getBrazilCertificateTypes(keyMediaType),
                        CertificateFormats.Paraguay => getParaguayCertificateTypes(keyMediaType),
                        CertificateFormats.CaboVerde => getCaboVerdeCertificateTypes(keyMediaType),
                        CertificateFormats.Ssl => getSslCertificateTypes(keyMediaType),
                        _ => throw new NotSupportedException()
                    };

                    // Candidates are new objects built for this media, so stamping them below does
                    // not affect other iterations.
                    foreach (var type in currTypes)
                    {
                        // Duplicate check: a candidate with an empty Code is added only if no
                        // stored type of this CA has the same Name, and one with a Code only if
                        // none has the same Code. Both comparisons ignore case. For example, a
                        // Brazil candidate named e-CPF A1 with no code is skipped when e-cpf a1 is
                        // already stored, while the Cabo Verde candidate coded FE-PJ is checked on
                        // its code alone, whatever its name.
                        if ((!string.IsNullOrEmpty(type.Code) || !caExistingTypes.Any(t => type.Name.Equals(t.Name, StringComparison.OrdinalIgnoreCase))) && (string.IsNullOrEmpty(type.Code) || !caExistingTypes.Any(t => type.Code.Equals(t.Code, StringComparison.OrdinalIgnoreCase))))
                        {
                            // Id, owner CA, media type, timestamps and the documents step are set
                            // only on candidates that pass the check; the builders leave them
                            // unset.
                            type.Id = Guid.NewGuid();
                            type.CertificationAuthority = registrationAuthority.CertificationAuthority;
                            type.KeyMediaType = keyMediaType;
                            type.CreationDate = timeProvider.Now;
                            type.UpdateDate = timeProvider.Now;
                            type.DocumentsStepEnabled = true;

                            dbContext.CertificateTypes.Add(type);

                            // Cria os tipos de titulares permitidos
                            switch (format)
                            {
                                // Brazil: personal types are linked only to the Person holder
                                // type, company types only to Enterprise, and any other Brazil
                                // type to both. So e-CPF A3 gets one AllowedHolderType row,
                                // pointing at the Pessoa física holder type.
                                case CertificateFormats.BrazilStandardV2:
                                    {
                                        // Enum.GetValues walks the holder type keys in value
                                        // order, Person then Enterprise, and each value that
                                        // passes the rule gets one link.
                                        foreach (BrazilHolderTypes brHolderType in Enum.GetValues(typeof(BrazilHolderTypes)))
                                        {
                                            // The cast holds because, for this format, every
                                            // candidate comes from getBrazilCertificateTypes,
                                            // which builds only BrazilCertificateType.
                                            var isMatch = (((BrazilCertificateType)type).BrazilType) switch
                                            {
                                                PkiBrazilCertificateTypes.Personal => brHolderType == BrazilHolderTypes.Person,
                                                PkiBrazilCertificateTypes.Company => brHolderType == BrazilHolderTypes.Enterprise,
                                                _ => true
                                            };

                                            if (isMatch)
                                            {
                                                // The link points to the holder type found or
                                                // created for this key, whether it came from the
                                                // database or was added earlier in this run.
                                                if (brHolderTypeDict.TryGetValue(brHolderType, out var holderType) && holderType != null)
                                                {
                                                    var allowedType = new AllowedHolderType()
                                                    {
                                                        Id = Guid.NewGuid(),
                                                        CertificateType = type,
                                                        HolderType = holderType
                                                    };

                                                    dbContext.AllowedHolderTypes.Add(allowedType);
                                                }
                                            }
                                        }

                                        break;
                                    }
                                // Paraguay: FirmaFisica is linked only to PersonaFisica and never
                                // on A1. The two sello types are linked to every holder type
                                // except PersonaFisica, which gives three links each. Any other
                                // Paraguay type gets all four holder types.
                                case CertificateFormats.Paraguay:
                                    {
                                        foreach (ParaguayHolderTypes pyHolderType in Enum.GetValues(typeof(ParaguayHolderTypes)))
                                        {
                                            // The cast holds because every Paraguay candidate is
                                            // built as ParaguayCertificateType.
                                            var isMatch = (((ParaguayCertificateType)type).ParaguayType) switch
                                            {
                                                PkiParaguayCertificateTypes.FirmaFisica => pyHolderType == ParaguayHolderTypes.PersonaFisica && keyMediaType != KeyMediaTypes.A1,
                                                PkiParaguayCertificateTypes.SelloAutomatico => pyHolderType != ParaguayHolderTypes.PersonaFisica,
                                                PkiParaguayCertificateTypes.SelloPublico => pyHolderType != ParaguayHolderTypes.PersonaFisica,
                                                _ => true
                                            };

                                            if (isMatch)
                                            {
                                                if (pyHolderTypeDict.TryGetValue(pyHolderType, out var holderType) && holderType != null)
                                                {
                                                    var allowedType = new AllowedHolderType()
                                                    {
                                                        Id = Guid.NewGuid(),
                                                        CertificateType = type,
                                                        HolderType = holderType
                                                    };

                                                    dbContext.AllowedHolderTypes.Add(allowedType);
                                                }
                                            }
                                        }

                                        break;
                                    }
                                // Cabo Verde: Selo types go to PessoaJuridica only,
                                // AutenticacaoIndividual to Individual only, and
                                // FaturaEletronicaPessoaFisica to none. Assinatura depends on the
                                // code: FE-PF, which the builder creates as Assinatura, is limited
                                // to Individual, while AQ and AQ-AS go to both holder types.
                                case CertificateFormats.CaboVerde:
                                    {
                                        foreach (CaboVerdeHolderTypes cbHolderType in Enum.GetValues(typeof(CaboVerdeHolderTypes)))
                                        {
                                            var isMatch = (((CaboVerdeCertificateType)type).CaboVerdeType) switch
                                            {
                                                PkiCaboVerdeCertificateTypes.Selo => cbHolderType == CaboVerdeHolderTypes.PessoaJuridica,
                                                PkiCaboVerdeCertificateTypes.FaturaEletronicaPessoaFisica => false,
                                                PkiCaboVerdeCertificateTypes.AutenticacaoIndividual => cbHolderType == CaboVerdeHolderTypes.Individual,
                                                PkiCaboVerdeCertificateTypes.Assinatura => type.Code == "FE-PF" ? cbHolderType == CaboVerdeHolderTypes.Individual : true,
                                                _ => true
                                            };

                                            if (isMatch)
                                            {
                                                if (cbHolderTypeDict.TryGetValue(cbHolderType, out var holderType) && holderType != null)
                                                {
                                                    var allowedType = new AllowedHolderType()
                                                    {
                                                        Id = Guid.NewGuid(),
                                                        CertificateType = type,
                                                        HolderType = holderType
                                                    };

                                                    dbContext.AllowedHolderTypes.Add(allowedType);
                                                }
                                            }
                                        }
                                        break;
                                    }
                                // SSL has no matching rule: every holder type found in the
                                // dictionary, which holds only Ssl, is linked to every SSL
                                // certificate type.
                                case CertificateFormats.Ssl:
                                    {
                                        foreach (SslHolderTypes sslHolderType in Enum.GetValues(typeof(SslHolderTypes)))
                                        {
                                            if (sslHolderTypeDict.TryGetValue(sslHolderType, out var holderType) && holderType != null)
                                            {
                                                var allowedType = new AllowedHolderType()
                                                {
                                                    Id = Guid.NewGuid(),
                                                    CertificateType = type,
                                                    HolderType = holderType
                                                };

                                                dbContext.AllowedHolderTypes.Add(allowedType);
                                            }
                                        }

                                        break;
                                    }
                                default:
                                    throw new NotSupportedException();
                            }

                            // One CertificateTypesCreated event per added type, attributed to the
                            // seeding user. Skipped candidates produce no event.
                            this.entitiesRepository.AddEvent(user, EventTypes.CertificateTypesCreated, type, null);
                        }
                    }
                }
            }


            // The only SaveChangesAsync call in this class. The authorities, service place, holder
            // types, certificate types and allowed holder links added above are written here in
            // one call. If any step above throws, this class saves none of them.
            await dbContext.SaveChangesAsync();

            return registrationAuthority;
        }

        /// <summary>
        /// In-memory keys for the Brazil holder types. The numeric values are not stored anywhere
        /// here, since holder types are matched in the database by name.
        /// </summary>
        enum BrazilHolderTypes
        {
            Person = 1,
            Enterprise = 2
        }

        /// <summary>
        /// Returns one HolderType per key. It reuses a stored holder type when its NormalizedName
        /// equals the DbNormalize form of the name, and otherwise adds a new one owned by the given
        /// CA. The lookup filters only by name, so a holder type with that name is reused whatever
        /// CA it belongs to. The query goes to the database, so holder types added but not yet
        /// saved in this run are not found by it.
        /// </summary>
        private async Task<Dictionary<BrazilHolderTypes, HolderType>> createOrGetBrazilHolderTypesAsync(CertificationAuthority certificationAuthority)
        {
            var holderTypes = new Dictionary<BrazilHolderTypes, HolderType>();

            foreach (BrazilHolderTypes brHolderType in Enum.GetValues(typeof(BrazilHolderTypes)))
            {
                
                var holderTypeName = getBrazilHolderTypeName(brHolderType);

                HolderType holderType;

                HolderType? ht = await dbContext.HolderTypes.Where(ht => ht.NormalizedName == holderTypeName.DbNormalize()).FirstOrDefaultAsync();

                holderType = ht;
                if (holderType == null)
                {
                    // Cria
                    holderType = new HolderType
                    {
                        Id = Guid.NewGuid(),
                        CertificationAuthority = certificationAuthority,
                        Name = holderTypeName,
                        RequiredDocumentTypes = getBrazilRequiredDocumentTypes(brHolderType).ConvertAll(t => t.ToString()),
                        OptionalDocumentTypes = getBrazilOptionalDocumentTypes(brHolderType).ConvertAll(t => t.ToString()),
                        CreationDate = timeProvider.Now,
                        UpdateDate = timeProvider.Now
                    };

                    dbContext.HolderTypes.Add(holderType);
                }

                // Enum.GetValues yields each value once, so Dictionary.Add never meets a repeated
                // key and every value gets exactly one entry.
                holderTypes.Add(brHolderType, holderType);
            }

            return holderTypes;
        }


        /// <summary>
        /// The caller stores these with ConvertAll and ToString, so the HolderFileTypes member
        /// names end up in the database; renaming a member changes what new rows store.
        /// </summary>
        private List<HolderFileTypes> getBrazilRequiredDocumentTypes(BrazilHolderTypes holderType)
        {
            return holderType switch
            {
                BrazilHolderTypes.Person => [HolderFileTypes.Identification],
                BrazilHolderTypes.Enterprise => [HolderFileTypes.Identification, HolderFileTypes.AtoRepresentanteLegal_Pj],
                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// Only Person gets optional documents; Enterprise gets an empty list and unknown values
        /// throw.
        /// </summary>
        private List<HolderFileTypes> getBrazilOptionalDocumentTypes(BrazilHolderTypes holderType)
        {
            return holderType switch
            {
                BrazilHolderTypes.Person => [HolderFileTypes.ComprovanteEndereco, HolderFileTypes.TituloEleitor, HolderFileTypes.CertificadoReservista, HolderFileTypes.CarteiraProfissional, HolderFileTypes.CategoriaProfissional],
                BrazilHolderTypes.Enterprise => [],

                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// These names serve as the display name and, after DbNormalize, as the key for finding
        /// existing holder types. Changing one makes a later run create a new holder type instead
        /// of reusing the stored one.
        /// </summary>
        private string getBrazilHolderTypeName(BrazilHolderTypes holderType)
        {
            return holderType switch
            {
                BrazilHolderTypes.Person => "Pessoa física",
                BrazilHolderTypes.Enterprise => "Pessoa jurídica",
                _ => throw new NotSupportedException()
            };
        }


        /// <summary>
        /// Builds one unsaved BrazilCertificateType per PkiBrazilCertificateTypes value for the
        /// given media. A1 gets the validity option new(1, 0, 0), A3 and A3SmartCloud get new(3, 0,
        /// 0), and Hsm gets no types. For example, Personal on A1 gives e-CPF A1, and Company on
        /// A3SmartCloud gives e-CNPJ A3 em nuvem. These types carry no Code, so InitAsync detects
        /// duplicates by name.
        /// </summary>
        private List<CertificateType> getBrazilCertificateTypes(KeyMediaTypes keyMediaType)
        {
            var list = new List<CertificateType>();

            foreach (PkiBrazilCertificateTypes type in Enum.GetValues(typeof(PkiBrazilCertificateTypes)))
            {
                // This runs before the media switch, so a PkiBrazilCertificateTypes value other
                // than Personal or Company throws NotSupportedException even on Hsm.
                var typeStr = getBrazilHolderTypeStr(type);

                // Media other than A1, A3, A3SmartCloud and Hsm throw. Only the A3 variant sets
                // CanIssueByAgentBeforeApproval.
                var brazilType = keyMediaType switch
                {
                    KeyMediaTypes.A1 => new BrazilCertificateType()
                    {
                        Name = typeStr + " A1",
                        Policies =
                        [
                            new() { Oid = "2.16.76.1.2.1.62", StatementUrl = "https://sample-ca.example/wp-content/uploads/2021/11/PC-A1-SAMPLE-CA-RFB_v3.0.pdf" }
                        ],
                        ValidityOptions = [new(1, 0, 0)]
                    },
                    KeyMediaTypes.A3 => new BrazilCertificateType()
                    {
                        Name = typeStr + " A3",
                        Policies =
                        [
                            new() { Oid = "2.16.76.1.2.3.62", StatementUrl = "https://sample-ca.example/wp-content/uploads/2021/11/PC-A3-SAMPLE-CA-RFB_v3.0.pdf" }
                        ],
                        ValidityOptions = [new(3, 0, 0)],
                        CanIssueByAgentBeforeApproval = true,
                    },
                    KeyMediaTypes.A3SmartCloud => new BrazilCertificateType()
                    {
                        Name = typeStr + " A3 em nuvem",
                        Policies =
                        [
                            new() { Oid = "2.16.76.1.2.3.62", StatementUrl = "https://sample-ca.example/wp-content/uploads/2021/11/PC-A3-SAMPLE-CA-RFB_v3.0.pdf" }
                        ],
                        ValidityOptions = [new(3, 0, 0)]
                    },
                    KeyMediaTypes.Hsm => null,
                    _ => throw new NotSupportedException()
                };


                // Hsm yields null and is skipped. The settings below apply to every Brazil type
                // that is built: biometrics step, identifier appended to the common name and key
                // size 4096.
                if (brazilType != null)
                {
                    brazilType.BiometricsStepEnabled = true;
                    brazilType.BrazilType = type;

                    brazilType.AppendIdentifierToCommonName = true;
                    brazilType.KeySize = 4096;

                    list.Add(brazilType);
                }
            }

            return list;
        }

        private string getBrazilHolderTypeStr(PkiBrazilCertificateTypes type)
        {
            return type switch
            {
                PkiBrazilCertificateTypes.Personal => "e-CPF",
                PkiBrazilCertificateTypes.Company => "e-CNPJ",
                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// Keys for the four Paraguay holder types, walked in value order both when holder types
        /// are created and when links are made.
        /// </summary>
        enum ParaguayHolderTypes
        {
            PersonaFisica = 1,
            EmpresaUnipersonal = 2,
            EntidadPublica = 3,
            EntidadPrivada = 4
        }

        /// <summary>
        /// Same find-or-create pattern as the Brazil method, matching by normalized name across all
        /// CAs. Paraguay holder types get required documents only, with no optional list.
        /// </summary>
        private async Task<Dictionary<ParaguayHolderTypes, HolderType>> createOrGetParaguayHolderTypesAsync(CertificationAuthority certificationAuthority)
        {
            var holderTypes = new Dictionary<ParaguayHolderTypes, HolderType>();

            foreach (ParaguayHolderTypes pyHolderType in Enum.GetValues(typeof(ParaguayHolderTypes)))
            {
                var holderTypeName = getParaguayHolderTypeName(pyHolderType);

                HolderType holderType;

                // Verifica se já existe
                HolderType? ht = await dbContext.HolderTypes.Where(ht => ht.NormalizedName == holderTypeName.DbNormalize()).FirstOrDefaultAsync();

                holderType = ht;

                if (holderType == null)
                {
                    // Cria
                    holderType = new HolderType
                    {
                        Id = Guid.NewGuid(),
                        CertificationAuthority = certificationAuthority,
                        Name = holderTypeName,
                        RequiredDocumentTypes = getParaguayRequiredDocumentTypes(pyHolderType).ConvertAll(t => t.ToString()),
                        CreationDate = timeProvider.Now,
                        UpdateDate = timeProvider.Now
                    };

                    dbContext.HolderTypes.Add(holderType);
                }

                holderTypes.Add(pyHolderType, holderType);
            }

            return holderTypes;
        }

        /// <summary>
        /// Builds Paraguay certificate types for one media. FirmaFisica is left out on A1 and Hsm,
        /// and every other type only on Hsm, so Hsm always yields an empty list. The name is the
        /// enum member name followed by a security level.
        /// </summary>
        private List<CertificateType> getParaguayCertificateTypes(KeyMediaTypes keyMediaType)
        {
            var list = new List<CertificateType>();

            foreach (PkiParaguayCertificateTypes type in Enum.GetValues(typeof(PkiParaguayCertificateTypes)))
            {
                var isMatch = type == PkiParaguayCertificateTypes.FirmaFisica ? keyMediaType != KeyMediaTypes.A1 && keyMediaType != KeyMediaTypes.Hsm : keyMediaType != KeyMediaTypes.Hsm;
                if (isMatch)
                {
                    // The level is S for SelloAutomatico and F otherwise, followed by the value
                    // ParaguayCertificateFormatService returns for the media. For a returned value
                    // L, SelloAutomatico gives SL, while SelloPublico gives FL.
                    var securityLevel = $"{(type == PkiParaguayCertificateTypes.SelloAutomatico ? "S" : "F")}{ParaguayCertificateFormatService.GetSecurityLevel(keyMediaType)}";

                    var name = $"{type} {securityLevel}";
                    // The sello wording is used only for SelloAutomatico. Every other type,
                    // SelloPublico included, gets the firma wording with the same security level.
                    var UserNotice = type == PkiParaguayCertificateTypes.SelloAutomatico ? $"certificado cualificado de sello electrónico tipo {securityLevel} sujeto a las condiciones de uso expuestas en la DPC del PCSC EJEMPLO S.A." : $"certificado cualificado de firma electrónica tipo {securityLevel} sujeta a las condiciones de uso expuestas en la DPC del PCSC EJEMPLO S.A.";


                    // Paraguay types carry no Code, so the duplicate check in InitAsync matches
                    // them by name, for example SelloPublico followed by its level.
                    var caboVerdeType = new ParaguayCertificateType()
                    {
                        Name = name,
                        ParaguayType = type,
                        Policies = [
                            new() { UserNotices = [UserNotice], Oid = "1.3.6.1.4.1.55152.1.1.4", StatementUrl = "https://py-ca.example/repositorio-de-documentos-publicos/" }
                    ],
                        ValidityOptions = getParaguayValidityOptions(keyMediaType),
                        KeySize = 2048
                    };

                    list.Add(caboVerdeType);
                }
            }

            return list;
        }

        /// <summary>
        /// A1 gets one validity option; every other media gets three: new(2, 0, 0), new(3, 0, 0)
        /// and new(4, 0, 0).
        /// </summary>
        private List<Period> getParaguayValidityOptions(KeyMediaTypes keyMediaTypes)
        {
            return keyMediaTypes switch
            {
                KeyMediaTypes.A1 => [new(1, 0, 0)],
                _ => [new(2, 0, 0), new(3, 0, 0), new(4, 0, 0)]
            };
        }

        private string getParaguayHolderTypeName(ParaguayHolderTypes holderType)
        {
            return holderType switch
            {
                ParaguayHolderTypes.PersonaFisica => "Persona fisica",
                ParaguayHolderTypes.EmpresaUnipersonal => "Empresa unipersonal",
                ParaguayHolderTypes.EntidadPublica => "Entidad pública",
                ParaguayHolderTypes.EntidadPrivada => "Entidad privada",
                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// PersonaFisica and EmpresaUnipersonal need only the cedula document. EntidadPublica needs
        /// four documents and EntidadPrivada five, both starting with the cedula.
        /// </summary>
        private List<HolderFileTypes> getParaguayRequiredDocumentTypes(ParaguayHolderTypes holderType)
        {
            return holderType switch
            {
                ParaguayHolderTypes.PersonaFisica => [HolderFileTypes.DocBasicoCedula],
                ParaguayHolderTypes.EmpresaUnipersonal => [HolderFileTypes.DocBasicoCedula],
                ParaguayHolderTypes.EntidadPublica => [HolderFileTypes.DocBasicoCedula, HolderFileTypes.DocBasicoPy_RUC, HolderFileTypes.DocBasicoPy_ActaDesignacion, HolderFileTypes.DocBasicoPy_CedulaRepresentanteLegal],
                ParaguayHolderTypes.EntidadPrivada => [HolderFileTypes.DocBasicoCedula, HolderFileTypes.DocBasicoPy_Acta, HolderFileTypes.DocBasicoPy_Estatutos, HolderFileTypes.DocBasicoPy_CedulaRepresentanteLegal, HolderFileTypes.DocBasicoPy_RUC],
                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// Keys for the two Cabo Verde holder types that the linking rules in InitAsync refer to.
        /// </summary>
        enum CaboVerdeHolderTypes
        {
            Individual = 1,
            PessoaJuridica = 2
        }

        /// <summary>
        /// Same find-or-create pattern as the other formats. Cabo Verde holder types also get a
        /// Code, PF or PJ, which is set only when the holder type is created; a reused holder type
        /// keeps whatever code it has.
        /// </summary>
        private async Task<Dictionary<CaboVerdeHolderTypes, HolderType>> createOrGetCaboVerdeHolderTypesAsync(CertificationAuthority certificationAuthority)
        {
            var holderTypes = new Dictionary<CaboVerdeHolderTypes, HolderType>();

            foreach (CaboVerdeHolderTypes cbHolderType in Enum.GetValues(typeof(CaboVerdeHolderTypes)))
            {

                var holderTypeName = getCaboVerdeHolderTypeName(cbHolderType);

                HolderType holderType;

                // Verifica se já existe
                HolderType? ht = await dbContext.HolderTypes.Where(ht => ht.NormalizedName == holderTypeName.DbNormalize()).FirstOrDefaultAsync();

                holderType = ht;

                if (holderType == null)
                {
                    // Cria
                    holderType = new HolderType
                    {
                        Id = Guid.NewGuid(),
                        CertificationAuthority = certificationAuthority,
                        Name = holderTypeName,
                        Code = getCaboVerdeHolderTypeCode(cbHolderType),
                        RequiredDocumentTypes = getCaboVerdeRequiredDocumentTypes(cbHolderType).ConvertAll(t => t.ToString()),
                        CreationDate = timeProvider.Now,
                        UpdateDate = timeProvider.Now
                    };

                    dbContext.HolderTypes.Add(holderType);
                }

                holderTypes.Add(cbHolderType, holderType);

            }

            return holderTypes;
        }

        private string getCaboVerdeHolderTypeName(CaboVerdeHolderTypes holderType)
        {
            return holderType switch
            {
                CaboVerdeHolderTypes.Individual => "Individual",
                CaboVerdeHolderTypes.PessoaJuridica => "Pessoa Jurídica",
                _ => throw new NotSupportedException()
            };
        }

        private string getCaboVerdeHolderTypeCode(CaboVerdeHolderTypes holderType)
        {
            return holderType switch
            {
                CaboVerdeHolderTypes.Individual => "PF",
                CaboVerdeHolderTypes.PessoaJuridica => "PJ",
                _ => throw new NotSupportedException()
            };
        }

        private List<HolderFileTypes> getCaboVerdeRequiredDocumentTypes(CaboVerdeHolderTypes holderType)
        {
            return holderType switch
            {
                CaboVerdeHolderTypes.Individual => [HolderFileTypes.BI, HolderFileTypes.BarCodeDoc],
                CaboVerdeHolderTypes.PessoaJuridica => [HolderFileTypes.DigitalSignatureCompanyArticles, HolderFileTypes.DigitalSignatureFRForm, HolderFileTypes.DigitalSignaturePassport, HolderFileTypes.DigitalSignatureGeneralCensus, HolderFileTypes.DigitalSignatureStatute],
                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// Builds the Cabo Verde types for one media: three each for Token, CloudHardware and Hsm,
        /// none for A3SmartCloud, and NotImplementedException for any other media. Every type has a
        /// Code, so InitAsync detects duplicates by code. The loop at the end gives all of them the
        /// same validity options and policies and picks the key size from the media.
        /// </summary>
        private List<CertificateType> getCaboVerdeCertificateTypes(KeyMediaTypes keyMediaType)
        {
            var list = new List<CertificateType>();

            switch (keyMediaType)
            {
                // Token types include the two electronic invoice types, which are the only ones in
                // this method with IsFaturaEletronica set.
                case KeyMediaTypes.Token:
                    list.Add(new CaboVerdeCertificateType
                    {
                        Name = "Autenticação Individual (Keystore)",
                        Code = "AI-KS",
                        CaboVerdeType = PkiCaboVerdeCertificateTypes.AutenticacaoIndividual
                    });

                    // FE-PJ is a Selo type, so the linking rules in InitAsync allow it only for
                    // PessoaJuridica.
                    list.Add(new CaboVerdeCertificateType
                    {
                        Name = "Fatura Eletrónica (Pessoa Jurídica)",
                        Code = "FE-PJ",
                        CaboVerdeType = PkiCaboVerdeCertificateTypes.Selo,
                        IsFaturaEletronica = true
                    });

                    // FE-PF is built as Assinatura; InitAsync recognizes it by this code and
                    // limits it to the Individual holder type.
                    list.Add(new CaboVerdeCertificateType
                    {
                        Name = "Fatura Eletrónica (Pessoa Física)",
                        Code = "FE-PF",
                        CaboVerdeType = PkiCaboVerdeCertificateTypes.Assinatura,
                        IsFaturaEletronica = true
                    });
                    break;
                case KeyMediaTypes.CloudHardware:
                    list.Add(new CaboVerdeCertificateType
                    {
                        Name = "Assinatura Digital",
                        Code = "AQ",
                        CaboVerdeType = PkiCaboVerdeCertificateTypes.Assinatura
                    });

                    list.Add(new CaboVerdeCertificateType
                    {
                        Name = "Autenticação Individual (Smartcard)",
                        Code = "AI-SC",
                        CaboVerdeType = PkiCaboVerdeCertificateTypes.AutenticacaoIndividual
                    });

                    list.Add(new CaboVerdeCertificateType
                    {
                        Name = "Selo Eletrónico",
                        Code = "SE",
                        CaboVerdeType = PkiCaboVerdeCertificateTypes.Selo
                    });
                    break;
                // Hsm yields the same three kinds as CloudHardware, with ADSS names and codes
                // ending in AS.
                case KeyMediaTypes.Hsm:

                    list.Add(new CaboVerdeCertificateType()
                    {
                        Name = "Assinatura Digital (ADSS)",
                        Code = "AQ-AS",
                        CaboVerdeType = PkiCaboVerdeCertificateTypes.Assinatura
                    });

                    list.Add(new CaboVerdeCertificateType()
                    {
                        Name = "Autenticação Individual (ADSS)",
                        Code = "AI-AS",
                        CaboVerdeType = PkiCaboVerdeCertificateTypes.AutenticacaoIndividual
                    });

                    list.Add(new CaboVerdeCertificateType
                    {
                        Name = "Selo Eletrónico (ADSS)",
                        Code = "SE-AS",
                        CaboVerdeType = PkiCaboVerdeCertificateTypes.Selo
                    });
                    break;
                // A3SmartCloud is accepted but produces no Cabo Verde types, unlike the default
                // branch, which throws.
                case KeyMediaTypes.A3SmartCloud:
                    break;
                default:
                    throw new NotImplementedException();
            }


            foreach (var certificate in list)
            {
                // Each certificate gets its own new validity list and policy list. Token types get
                // key size 4096 and the others 2048; for example, FE-PJ gets 4096 and SE-AS gets
                // 2048.
                certificate.ValidityOptions = [new(1, 0, 0), new(2, 0, 0)];
                certificate.KeySize = keyMediaType == KeyMediaTypes.Token ? 4096 : 2048;

                certificate.Policies = [new()
                {
                    Oid = "2.16.132.1.2.2.3.2",
                    StatementUrl = "https://pki.cv-trust.example"
                },
                new()
                {
                    Oid = "2.16.132.1.3.2.3.2",
                    StatementUrl = "https://pki.cv-trust.example"
                }];
            }

            return list;
        }

        enum SslHolderTypes
        {
            Ssl = 1
        }

        /// <summary>
        /// Same find-or-create pattern for the single SSL holder type, which requires the eight
        /// documents listed by getSslRequiredDocumentTypes.
        /// </summary>
        private async Task<Dictionary<SslHolderTypes, HolderType>> createOrGetSslHolderTypesAsync(CertificationAuthority certificationAuthority)
        {
            var holderTypes = new Dictionary<SslHolderTypes, HolderType>();

            foreach (SslHolderTypes sslHolderType in Enum.GetValues(typeof(SslHolderTypes)))
            {

                var holderTypeName = getSslHolderTypeName(sslHolderType);

                HolderType holderType;

                // Verifica se já existe
                HolderType? ht = await dbContext.HolderTypes.Where(ht => ht.NormalizedName == holderTypeName.DbNormalize()).FirstOrDefaultAsync();
                holderType = ht;
                if (holderType == null)
                {
                    // Cria
                    holderType = new HolderType
                    {
                        Id = Guid.NewGuid(),
                        CertificationAuthority = certificationAuthority,
                        Name = holderTypeName,
                        RequiredDocumentTypes = getSslRequiredDocumentTypes(sslHolderType).ConvertAll(t => t.ToString()),
                        CreationDate = timeProvider.Now,
                        UpdateDate = timeProvider.Now
                    };

                    dbContext.HolderTypes.Add(holderType);
                }

                holderTypes.Add(sslHolderType, holderType);

            }

            return holderTypes;
        }

        private string getSslHolderTypeName(SslHolderTypes type)
        {
            return type switch
            {
                SslHolderTypes.Ssl => "Pessoa Jurídica (SSL)",
                _ => throw new NotImplementedException()
            };
        }

        private List<HolderFileTypes> getSslRequiredDocumentTypes(SslHolderTypes type)
        {
            return type switch
            {
                SslHolderTypes.Ssl => [HolderFileTypes.SslCompanyArticles, HolderFileTypes.BarCodeDoc, HolderFileTypes.SslFRForm, HolderFileTypes.SslPaymentForm, HolderFileTypes.DigitalSignatureCompanyArticles, HolderFileTypes.SslPassport, HolderFileTypes.DigitalSignatureStatute, HolderFileTypes.DigitalSignatureGeneralCensus],
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Only Token produces SSL types, two of them. Every other media returns an empty list, so
        /// enabling more media adds no SSL types.
        /// </summary>
        private List<CertificateType> getSslCertificateTypes(KeyMediaTypes keyMediaType)
        {
            var list = new List<CertificateType>();

            if (keyMediaType == KeyMediaTypes.Token)
            {
                // EV SSL is issued from a CSR, allows up to two alternative DNS names, and
                // requires the EV country and serial number from the holder. It has a single
                // validity option and, like the other SSL type, a Code, so reruns match it by
                // code.
                var extendedValidation = new SslCertificateType()
                {
                    Name = "EV SSL",
                    Code = "SSL",
                    ValidityOptions = [new(1, 0, 0)],
                    KeySize = 4096,
                    KeyUsages = [KeyUsages.DigitalSignature, KeyUsages.KeyAgreement, KeyUsages.KeyEncipherment],
                    ExtendedKeyUsages = [ExtendedKeyUsages.ClientAuthentication, ExtendedKeyUsages.ServerAuthentication],
                    Policies = [new()
                    {
                        Oid = "2.23.140.1.1",
                        StatementUrl = "https://pki.cv-trust.example/document_repository"
                    }],
                    IncludeComplianceStatement = true,
                    QualifiedType = QualifiedCertificateTypes.WebSiteAuthenticationEV,
                    IssueByCsr = true,
                    MaxAlternativeDnsNames = 2,
                    EVCountryMode = CertificateFieldModes.RequiredFromHolder,
                    RegistrationSchemeIdentifier = "VAT",
                    SerialNumberMode = CertificateFieldModes.RequiredFromHolder,
                    LegislationCountryCode = "CV",
                };

                list.Add(extendedValidation);

                // Autenticação Web differs from EV SSL: it is not issued from a CSR, allows no
                // alternative DNS names, does not allow the EV country field, offers two validity
                // options and uses the same two policies as the Cabo Verde types.
                var webAuthentication = new SslCertificateType()
                {
                    Name = "Autenticação Web",
                    Code = "AW",
                    ValidityOptions = [new(1, 0, 0), new(2, 0, 0)],
                    KeySize = 4096,
                    KeyUsages = [KeyUsages.DigitalSignature, KeyUsages.KeyAgreement, KeyUsages.KeyEncipherment],
                    ExtendedKeyUsages = [ExtendedKeyUsages.ClientAuthentication, ExtendedKeyUsages.ServerAuthentication],
                    Policies = [new()
                    {
                        Oid = "2.16.132.1.2.2.3.2",
                        StatementUrl = "https://pki.cv-trust.example"
                    },
                    new()
                    {
                        Oid = "2.16.132.1.3.2.3.2",
                        StatementUrl = "https://pki.cv-trust.example"
                    }],
                    IncludeComplianceStatement = true,
                    QualifiedType = QualifiedCertificateTypes.WebSiteAuthenticationEV,
                    IssueByCsr = false,
                    MaxAlternativeDnsNames = 0,
                    EVCountryMode = CertificateFieldModes.NotAllowed,
                    SerialNumberMode = CertificateFieldModes.RequiredFromHolder
                };

                list.Add(webAuthentication);
            }

            return list;
        }
    }
}
