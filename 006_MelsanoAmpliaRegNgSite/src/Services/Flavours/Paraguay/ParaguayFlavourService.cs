/*
 * Supplies the Paraguay settings behind IFlavourService: one certificate format, Spanish field
 * labels, the department list, the allowed holder file types and the identifier rules. Personal
 * identifiers must take the CI form, organization identifiers go through the shared RUC validator,
 * and the certificate identifier comes from the subject's serial number. Contact and subtype
 * checks accept every input. Both ADSS id methods throw NotSupportedException, so this flavour
 * cannot supply those ids.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.Configuration;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Pki;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Validations = Melsano.AmpliaRegNg.Api.Attributes.Validations;

namespace Melsano.AmpliaRegNg.Site.Services.Flavours.Paraguay
{
    public class ParaguayFlavourService : IFlavourService
    {
        public Api.Flavours Flavour { get => Api.Flavours.Paraguay; }

        public CertificateFormats DefaultCertificateFormat => CertificateFormats.AmpliaBridgeHsmParaguay;

        public List<CertificateFormats> EnabledCertificateFormats => new List<CertificateFormats>
        {
            CertificateFormats.AmpliaBridgeHsmParaguay,
        };

        public Labels Labels => new Labels
        {
            CompanyIdentifier = "RUC",
            CompanyLegalName = "Razón Social",
            CompanyBrandName = "Nombre Comercial",
            UserIdentifier = "Cédula de Identidad",
            HolderIdentifier = "Cédula de Identidad o Pasaporte",
        };

        /// <summary>
        /// Rebuilt on each read into StateModel values keyed by code; "PY-ASU" is the one code
        /// without a number and yields the name "Capital".
        /// </summary>
        public Dictionary<string, StateModel> States => new Dictionary<string, string>
        {
            ["PY-ASU"] = "Capital",
            ["PY-16"] = "Alto Paraguay",
            ["PY-10"] = "Alto Paraná",
            ["PY-13"] = "Amambay",
            ["PY-19"] = "Boquerón",
            ["PY-5"] = "Caaguazú",
            ["PY-6"] = "Caazapá",
            ["PY-14"] = "Canindeyú",
            ["PY-11"] = "Central",
            ["PY-1"] = "Concepción",
            ["PY-3"] = "Cordillera",
            ["PY-4"] = "Guairá",
            ["PY-7"] = "Itapúa",
            ["PY-8"] = "Misiones",
            ["PY-12"] = "Ñeembucú",
            ["PY-9"] = "Paraguarí",
            ["PY-15"] = "Presidente Hayes",
            ["PY-2"] = "San Pedro",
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

        // CI12345678
        public bool ValidateIdentifier(string identifier)
        {
            // Anchored at both ends and case-sensitive: "CI12345678" passes, while "ci123", a bare
            // "CI", "CI12A" and a passport form such as "PAS123" all fail.
            return Regex.IsMatch(identifier, "^CI\\d+$");
        }

        public bool ValidateOrganizationIdentifier(string organizationIdentifier)
        {
            // Leaves the whole RUC check to the shared Validations helper.
            return Validations.IsValidParaguayRuc(organizationIdentifier);
        }

        /// <summary>
        /// The prefix picks the label and is cut off: "CI123" gives "Cédula de identidad: 123",
        /// "PAS999" gives "Pasaporte: 999", and anything else, e.g. "X1", gives "Identificador:
        /// X1". The CI test runs first, and both tests are case-sensitive.
        /// </summary>
        public string GetIdentifierWithLabel(string identifier) => identifier.StartsWith("CI") ? $"Cédula de identidad: {identifier.Substring(2)}" : identifier.StartsWith("PAS") ? $"Pasaporte: {identifier.Substring(3)}" : $"Identificador: {identifier}";

        public List<HolderFileTypes> GetEnabledHolderFileTypes()
        {
            var enabledHolderFiles = new List<HolderFileTypes>()
            {
                HolderFileTypes.AutenticacionDigitalOtorgamientoCertificado,
                HolderFileTypes.AutorizacionOtorgamientoCertificado,
                HolderFileTypes.DocumentacionPersonaJuridicaPrivadaRepresentantesLegalesLODR,
                HolderFileTypes.DocumentacionPersonaJuridicaPrivadaRepresentanteLegal,
                HolderFileTypes.DocumentacionPersonaJuridicaPublicaRepresentanteLegal,
                HolderFileTypes.DocumentacionPersonaJuridicaPublicaRepresentantesLegalesLODR,
                HolderFileTypes.DocumentacionPersonaJuridicaPublicaRepresentantesLegales
            };
            return enabledHolderFiles;
        }

        public void ValidateContacts(Order order, ContactData contact)
        {
            // Not validated, yet
        }

        public string GetDefaultAdssUserId(Order order)
        {
            // Both ADSS id getters throw, so any caller that asks this flavour for them must
            // handle NotSupportedException.
            throw new NotSupportedException();
        }

        public string GetDefaultAdssKeyId(Order order)
        {
            throw new NotSupportedException();
        }

        public List<HolderFileSubtypes>? GetAllowedSubtypes(string holderFileType)
        {
            return null;
        }

        public List<DocumentParts>? GetAllowedDocumentParts(HolderFileSubtypes subtype)
        {
            return null;
        }

        public void ValidateRequiredHolderFileSubtypes(IEnumerable<(string type, HolderFileSubtypes? subtype, DocumentParts? part)> types, HolderType holderType)
        {
            // Not validated, yet
        }

        public string? GetCertificateIdentifier(PKCertificate pkCertificate)
        {
            // The subject's serial number is returned as it is, with no prefix stripping, unlike
            // the Cabo Verde flavour.
            return pkCertificate.SubjectName.SerialNumber;
        }
    }
}
