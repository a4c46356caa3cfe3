/*
 * Supplies the Cabo Verde settings that the site reads through IFlavourService: certificate
 * formats, field labels, the municipality list, the allowed holder file types, and a few
 * identifier and contact rules. Most validation hooks are empty or accept any input, so only
 * ValidateIdentifier and ValidateContacts can reject input, and only GetCertificateIdentifier
 * reshapes it. The ADSS user and key ids are derived from the order and its holder.
 * GetCertificateIdentifier reads the NIF back out of an issued certificate's subject.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Configuration;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Pki;
using System;
using System.Collections.Generic;
using System.Linq;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;

namespace Melsano.AmpliaRegNg.Site.Services.Flavours.CaboVerde
{
    public class CaboVerdeFlavourService : IFlavourService
    {
        /// <summary>
        /// Subject attribute OID that GetCertificateIdentifier reads; its value may carry the
        /// country prefix below.
        /// </summary>
        private const string AssinaturaDigitalNifFieldOid = "1.3.6.1.4.1.18838.1.1";
        /// <summary>
        /// Stripped from the front of the subject value without regard to case, so "cv-123456" and
        /// "CV-123456" both yield "123456".
        /// </summary>
        private const string FaturaEletronicaCountryPrefix = "CV-";

        public Api.Flavours Flavour { get => Api.Flavours.CaboVerde; }

        public CertificateFormats DefaultCertificateFormat => CertificateFormats.AmpliaBridgeHsmCaboVerde;

        /// <summary>
        /// Expression-bodied, so each read builds a new list; a caller that adds to it changes
        /// nothing for the next caller.
        /// </summary>
        public List<CertificateFormats> EnabledCertificateFormats => new List<CertificateFormats>
        {
            CertificateFormats.AmpliaBridgeHsmCaboVerde,
            CertificateFormats.AmpliaNectGovDocumentos,
        };

        public Labels Labels => new Labels
        {
            CompanyIdentifier = "NIF da Empresa",
            CompanyLegalName = "Razão Social",
            CompanyBrandName = "Nome Comercial",
            UserIdentifier = "NIF",
            HolderIdentifier = "NIF",
        };

        /// <summary>
        /// Rebuilt on every read: each code-to-name pair becomes a StateModel keyed by the same
        /// code, e.g. "CB-6" maps to a StateModel with code "CB-6" and name "Praia".
        /// FlavourServiceExtensions.GetStateName looks names up here.
        /// </summary>
        public Dictionary<string, StateModel> States => new Dictionary<string, string>
        {
            ["CB-1"] = "Tarrafal",
            ["CB-2"] = "São Miguel",
            ["CB-3"] = "São Salvador do Mundo",
            ["CB-4"] = "Santa Cruz",
            ["CB-5"] = "São Domingos",
            ["CB-6"] = "Praia",
            ["CB-7"] = "Ribeira Grande de Santiago",
            ["CB-8"] = "São Lourenço dos Órgãos",
            ["CB-9"] = "Santa Catarina",
            ["CB-10"] = "Brava",
            ["CB-11"] = "São Filipe",
            ["CB-12"] = "Santa Catarina do Fogo",
            ["CB-13"] = "Mosteiros",
            ["CB-14"] = "Maio",
            ["CB-15"] = "Boa Vista",
            ["CB-16"] = "Sal",
            ["CB-17"] = "Ribeira Brava",
            ["CB-18"] = "Tarrafal de São Nicolau",
            ["CB-19"] = "São Vicente",
            ["CB-20"] = "Porto Novo",
            ["CB-21"] = "Ribeira Grande",
            ["CB-22"] = "Paul",
        }.ToDictionary(kv => kv.Key, kv => new StateModel(kv.Key, kv.Value));

        public void FillBaseRegistrationAgent(RegistrationAgent agent, BaseRegistrationAgentRequest request)
        {
            // Not supported
        }

        public void ValidateAddressRequest(string pathToAddressRequest, AddressRequest request, BusinessService business)
        {
        }

        public void ValidateBaseRegistrationAgentRequest(BaseRegistrationAgentRequest request, BusinessService business)
        {
            // Not supported
        }

        public bool ValidateIdentifier(string identifier)
        {
            // Only the length is checked, inclusive at both ends: "123" fails, "1234" and a
            // 20-character value pass, and 21 characters fail. A null identifier throws
            // NullReferenceException here.
            return identifier.Length >= 4 && identifier.Length <= 20;
        }

        public string GetIdentifierWithLabel(string identifier) => $"NIF: {identifier}";

        public List<HolderFileTypes> GetEnabledHolderFileTypes()
        {
            var enabledHolderFiles = new List<HolderFileTypes>()
            {
                HolderFileTypes.RepresentacaoLegalPFEN,
                HolderFileTypes.RepresentacaoLegalPFPR,
                HolderFileTypes.RepresentacaoLegalPJARDIRD,
                HolderFileTypes.RepresentacaoLegalPJARDIRF,
                HolderFileTypes.RepresentacaoLegalPJARDREV,
                HolderFileTypes.RepresentacaoLegalPJARDSIE,
                HolderFileTypes.RepresentacaoLegalPJARDSIF,
                HolderFileTypes.RepresentacaoLegalPJARDSPE,
                HolderFileTypes.RepresentacaoLegalPJARDSPF,
                HolderFileTypes.RepresentacaoLegalPJEPECON,
                HolderFileTypes.RepresentacaoLegalPJEPEDIR,
                HolderFileTypes.RepresentacaoLegalPJEPEREV,
                HolderFileTypes.RepresentacaoLegalPJEPESIE,
                HolderFileTypes.RepresentacaoLegalPJEPESPE,
                HolderFileTypes.RepresentacaoLegalPJOUTR
            };
            return enabledHolderFiles;
        }

        public bool ValidateOrganizationIdentifier(string identifier)
        {
            // NIF da empresa, para pessoa jurídica ou cliente final.
            return true;
        }

        public void ValidateContacts(Order order, ContactData contacts)
        {
            // Validações de cadastro são feitas apenas para Cliente final:
            if (order.Type.KeyMediaType == KeyMediaTypes.CloudHsmMobileApp)
            {
                // Length limits apply only to orders whose key media is CloudHsmMobileApp; other
                // orders pass whatever lengths they carry. The email check runs first, so an order
                // over both limits reports the email.
                if (contacts.EmailAddress.Length > 50)
                {
                    throw new ApiException(ErrorCodes.ContactEmailAddressIsTooLong, $"{nameof(contacts.EmailAddress)} cannot exceed {50} characters");
                }
                if (contacts.Phone.Length > 100)
                {
                    throw new ApiException(ErrorCodes.ContactEmailAddressIsTooLong, $"{nameof(contacts.Phone)} cannot exceed {100} characters");
                }
            }
        }

        public string GetDefaultAdssUserId(Order order)
        {
            // The holder's email address is used as the ADSS user id, with no check that it is
            // set.
            return order.Holder.EmailAddress;
        }

        public string GetDefaultAdssKeyId(Order order)
        {
            // SaleNumber wins when it is non-empty; otherwise the order's own Number is used.
            // Example: SaleNumber null and Number "1234" give "1234" before any suffix.
            string orderNumber = !string.IsNullOrEmpty(order.SaleNumber) ? order.SaleNumber : order.Number;
            if (order is CaboVerdeOrder CVorder)
            {
                // Only a CaboVerdeOrder gets the suffix: the order above becomes "1234-" followed
                // by its certificate type's CaboVerdeType; any other Order returns the bare
                // number.
                orderNumber += $"-{CVorder.TypedCertificateType.CaboVerdeType}";
            }
            return orderNumber;
        }

        public List<HolderFileSubtypes>? GetAllowedSubtypes(string holderFileType)
        {
            // Returns null for every holder file type; GetAllowedDocumentParts below does the same
            // for every subtype.
            return null;
        }

        public List<DocumentParts>? GetAllowedDocumentParts(HolderFileSubtypes subtype)
        {
            return null;
        }

        public void ValidateRequiredHolderFileSubtypes(IEnumerable<(string type, HolderFileSubtypes? subtype, DocumentParts? part)> types, HolderType holderType)
        {
            // Sem regras específicas
        }

        public string? GetCertificateIdentifier(PKCertificate pkCertificate)
        {
            // A null value skips the prefix check and is returned as it is; any other value loses
            // a leading prefix only when one is present.
            var pass = pkCertificate.SubjectName.GetValue(AssinaturaDigitalNifFieldOid);
            if (pass is not null && pass.StartsWith(FaturaEletronicaCountryPrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                pass = pass.Substring(FaturaEletronicaCountryPrefix.Length);
            }
            return pass;
        }
    }
}
