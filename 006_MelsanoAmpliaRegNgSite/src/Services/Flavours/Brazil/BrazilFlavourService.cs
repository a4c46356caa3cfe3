/*
 * Supplies the Brazil rules the site asks of a flavour: the certificate format, field labels,
 * state list, how agents and addresses are filled and checked, how CPF and CNPJ identifiers are
 * validated and shown, which holder files and subtypes are allowed, and which values serve as the
 * default ADSS user and key ids. Most members return fixed values built anew on each read. The
 * validation methods report problems by adding model errors to the BusinessService they are given.
 * ValidateBaseRegistrationAgentRequest reuses ValidateAddressRequest for the agent's nested
 * address, with a path prefix so errors land under that field.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Configuration;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Validators;
using Melsano.Amplia.Api;
using Melsano.Pki;
using System;
using System.Collections.Generic;
using System.Linq;
using Validations = Melsano.AmpliaRegNg.Site.Validators.Validations;

namespace Melsano.AmpliaRegNg.Site.Services.Flavours.Brazil
{
    /// <summary>
    /// ICP-Brasil rules: holders by CPF, organizations by CNPJ, the 27 federative units as states.
    /// </summary>
    public class BrazilFlavourService : IFlavourService
    {
        /// <summary>
        /// Always Brazil.
        /// </summary>
        public Api.Flavours Flavour { get => Api.Flavours.Brazil; }

        public CertificateFormats DefaultCertificateFormat => CertificateFormats.PkiBrazil;

        /// <summary>
        /// A new list on every read, holding only the Brazil PKI format, which is also the default.
        /// </summary>
        public List<CertificateFormats> EnabledCertificateFormats => new List<CertificateFormats>
        {
            CertificateFormats.PkiBrazil,
        };

        /// <summary>
        /// A new Labels object on every read. Both the user and the holder identifiers are labelled
        /// CPF, and the company one CNPJ.
        /// </summary>
        public Labels Labels => new Labels
        {
            CompanyIdentifier = "CNPJ",
            CompanyLegalName = "Razão Social",
            CompanyBrandName = "Nome Fantasia",
            UserIdentifier = "CPF",
            HolderIdentifier = "CPF",
        };

        /// <summary>
        /// Built anew on every read from the 27 code-name pairs, each turned into a StateModel
        /// keyed by its two-letter code. Keys use the default case-sensitive comparer, so "SP" is
        /// found and "sp" is not.
        /// </summary>
        public Dictionary<string, StateModel> States => new Dictionary<string, string>
        {
            ["AC"] = "Acre",
            ["AL"] = "Alagoas",
            ["AP"] = "Amapá",
            ["AM"] = "Amazonas",
            ["BA"] = "Bahia",
            ["CE"] = "Ceará",
            ["DF"] = "Distrito Federal",
            ["ES"] = "Espírito Santo",
            ["GO"] = "Goiás",
            ["MA"] = "Maranhão",
            ["MT"] = "Mato Grosso",
            ["MS"] = "Mato Grosso do Sul",
            ["MG"] = "Minas Gerais",
            ["PA"] = "Pará",
            ["PB"] = "Paraíba",
            ["PR"] = "Paraná",
            ["PE"] = "Pernambuco",
            ["PI"] = "Piauí",
            ["RJ"] = "Rio de Janeiro",
            ["RN"] = "Rio Grande do Norte",
            ["RS"] = "Rio Grande do Sul",
            ["RO"] = "Rondônia",
            ["RR"] = "Roraima",
            ["SC"] = "Santa Catarina",
            ["SP"] = "São Paulo",
            ["SE"] = "Sergipe",
            ["TO"] = "Tocantins",
        }.ToDictionary(kv => kv.Key, kv => new StateModel(kv.Key, kv.Value));

        /// <summary>
        /// The agent's address and Brazil data (documents, training, education, voter title, work card) from its request.
        /// </summary>
        public void FillBaseRegistrationAgent(RegistrationAgent agent, BaseRegistrationAgentRequest request)
        {
            // BrazilParams must be non-null here, since its members are read directly.
            // ValidateBaseRegistrationAgentRequest is where a missing one is reported.
            var p = request.BrazilParams;
            // The address goes through FillAddress. Every other line copies one Brazil field as
            // is, so a null in the request clears the agent's value.
            agent.FillAddress(p.Address);
            agent.Identification = p.Identification;
            agent.IdentificationExpediter = p.IdentificationExpediter;
            agent.IdentificationFederativeUnit = p.IdentificationFederativeUnit;
            agent.MotherName = p.MotherName;
            agent.SocialName = p.SocialName;
            agent.GraphoscopyEntityName = p.GraphoscopyEntityName;
            agent.GraphoscopyConclusionDate = p.GraphoscopyConclusionDate;
            agent.TrainingEntityName = p.TrainingEntityName;
            agent.TrainingConclusionDate = p.TrainingConclusionDate;
            agent.TrainingType = p.TrainingType;
            agent.EducationLevel = p.EducationLevel;
            agent.EducationalInstitution = p.EducationalInstitution;
            agent.EducationConclusionYear = p.EducationConclusionYear;
            agent.VoterTitleType = p.VoterTitleType;
            agent.VoterTitleNumber = p.VoterTitleNumber;
            agent.VoterTitleCity = p.VoterTitleCity;
            agent.VoterTitleState = p.VoterTitleState;
            agent.VoterTitleZone = p.VoterTitleZone;
            agent.VoterTitleSection = p.VoterTitleSection;
            agent.WorkCardNumber = p.WorkCardNumber;
            agent.WorkCardSeries = p.WorkCardSeries;
        }

        /// <summary>
        /// The state is one of the federative units.
        /// </summary>
        public void ValidateAddressRequest(string pathToAddressRequest, AddressRequest request, BusinessService business)
        {
            // A null code is caught before the lookup, since Dictionary.ContainsKey throws on a
            // null key. "SP" passes, while "XX" or "sp" adds an error at, for example,
            // "brazilParams.address.stateCode".
            if (request.StateCode == null || !States.ContainsKey(request.StateCode))
            {
                business.AddModelError($"{pathToAddressRequest}.stateCode", "Invalid state");
            }
        }

        /// <summary>
        /// Agents in Brazil carry their Brazil data (its fields are checked by their annotations).
        /// </summary>
        public void ValidateBaseRegistrationAgentRequest(BaseRegistrationAgentRequest request, BusinessService business)
        {
            // Without BrazilParams nothing else can be checked, so the method stops after this one
            // error.
            if (request.BrazilParams == null)
            {
                business.AddModelError("brazilParams", "The Brazil agent data is required");
                return;
            }
            // The address is optional at this level. Only a present one has its state checked,
            // with errors placed under "brazilParams.address".
            if (request.BrazilParams.Address != null)
            {
                ValidateAddressRequest("brazilParams.address", request.BrazilParams.Address, business);
            }
        }

        /// <summary>
        /// A CPF with valid check digits; punctuation is ignored. An empty value fails.
        /// </summary>
        public bool ValidateIdentifier(string identifier) => !string.IsNullOrWhiteSpace(identifier) && Validations.IsValidCPF(identifier);

        /// <summary>
        /// Same shape as the CPF check: null, empty or blank input fails before the CNPJ check
        /// digits are tested.
        /// </summary>
        public bool ValidateOrganizationIdentifier(string identifier) => !string.IsNullOrWhiteSpace(identifier) && Validations.IsValidCnpj(identifier);

        /// <summary>
        /// "12345678909" gives "CPF: 123.456.789-09"; a value that is not 11 digits is shown as given.
        /// </summary>
        public string GetIdentifierWithLabel(string identifier)
        {
            // Keeps only digits, so "123.456.789-09" also gives the formatted form. Null becomes
            // "", which fails the length test and prints as "CPF: ".
            var digits = new string((identifier ?? "").Where(char.IsDigit).ToArray());
            // The ranges split the 11 digits into groups of 3, 3, 3 and 2.
            return digits.Length == 11 ? $"CPF: {digits[..3]}.{digits[3..6]}.{digits[6..9]}-{digits[9..]}" : $"CPF: {identifier}";
        }

        public List<HolderFileTypes> GetEnabledHolderFileTypes()
        {
            // A new list per call with the nine file types Brazil holders may send.
            return new List<HolderFileTypes>()
            {
                HolderFileTypes.Identification,
                HolderFileTypes.AddressProof,
                HolderFileTypes.Pis,
                HolderFileTypes.Cei,
                HolderFileTypes.Caepf,
                HolderFileTypes.VoterTitle,
                HolderFileTypes.Photo,
                HolderFileTypes.EntityConstitution,
                HolderFileTypes.AdditionalDocument,
            };
        }

        public void ValidateContacts(Order order, ContactData contact)
        {
        }

        /// <summary>
        /// The holder's identifier (CPF) is the default user id.
        /// </summary>
        public string GetDefaultAdssUserId(Order order)
        {
            return order.Holder.Identifier;
        }

        public string GetDefaultAdssKeyId(Order order)
        {
            // The sale number wins when present. An order with a null or empty sale number falls
            // back to its own number.
            return !string.IsNullOrEmpty(order.SaleNumber) ? order.SaleNumber : order.Number;
        }

        /// <summary>
        /// Identification documents take the Brazilian identity document kinds as subtypes.
        /// </summary>
        public List<HolderFileSubtypes>? GetAllowedSubtypes(string holderFileType)
        {
            // The type is compared with the enum name as text, exactly and case-sensitively, so
            // only "Identification" gets the ten subtypes. Every other type gets null.
            return holderFileType == HolderFileTypes.Identification.ToString()
                ? new List<HolderFileSubtypes> { HolderFileSubtypes.Rg, HolderFileSubtypes.Cnh, HolderFileSubtypes.CTPS, HolderFileSubtypes.Passport, HolderFileSubtypes.RNE, HolderFileSubtypes.CIN, HolderFileSubtypes.OAB, HolderFileSubtypes.CRC, HolderFileSubtypes.CRM, HolderFileSubtypes.ProfessionalLicense }
                : null;
        }

        public List<DocumentParts>? GetAllowedDocumentParts(HolderFileSubtypes subtype)
        {
            // The subtype is not consulted: every subtype allows front, back, complete and digital
            // parts.
            return new List<DocumentParts> { DocumentParts.Front, DocumentParts.Back, DocumentParts.Complete, DocumentParts.Digital };
        }

        public void ValidateRequiredHolderFileSubtypes(IEnumerable<(string type, HolderFileSubtypes? subtype, DocumentParts? part)> types, HolderType holderType)
        {
        }

        /// <summary>
        /// The CPF of the ICP-Brasil holder fields.
        /// </summary>
        public string? GetCertificateIdentifier(PKCertificate pkCertificate)
        {
            return pkCertificate.PkiBrazil.CPF;
        }
    }
}
