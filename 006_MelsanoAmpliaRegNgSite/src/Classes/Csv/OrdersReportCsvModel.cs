/*
 * Holds one flat row per certificate order for the orders CSV report, plus a CsvHelper ClassMap
 * that names every column through the ReportsService localizer. The map's constructor reads each
 * header from the localizer once, so a map instance keeps those header texts for every row it
 * writes. CsvHelper numbers columns in the order the Map calls run, so moving a Map line moves its
 * column. Four identifier headers take a Labels value as a format argument, and only the
 * confirmation reasons column gets a custom converter.
 */
using CsvHelper.Configuration;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Configuration;
using Melsano.AmpliaRegNg.Site.Business;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Site.Classes.Csv
{
    /// <summary>
    /// Modelo do relatório CSV de pedidos de certificado.
    /// </summary>
    public class OrdersReportCsvModel
    {
        /// <summary>
        /// When this map is used, a property with no Map call below is not written, so new
        /// properties must be added there as well.
        /// </summary>
        public string OrderNumber { get; set; }
        public Guid Id { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationIdentifier { get; set; }
        public BrazilIdentificationTypes? IdentificationType { get; set; }
        public string IdentificationNumber { get; set; }
        public string IdentificationExpediter { get; set; }
        public string IdentificationState { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Phone { get; set; }
        public string EmailAddress { get; set; }
        public string AlternativePhone { get; set; }
        public string AlternativeEmailAddress { get; set; }
        public string CertificateType { get; set; }
        public string HolderTypeName { get; set; }
        public int ValidityYears { get; set; }
        public int ValidityMonths { get; set; }
        public int ValidityDays { get; set; }
        public string SerialNumber { get; set; }
        public string ValidationAgentName { get; set; }
        public string ValidationAgentIdentifier { get; set; }
        public DateTimeOffset? ValidationDate { get; set; }
        public string ConfirmationAgentName { get; set; }
        public string ConfirmationAgentIdentifier { get; set; }
        public DateTimeOffset? ConfirmationDate { get; set; }
        public DateTimeOffset? CertificateValidityStartDate { get; set; }
        public DateTimeOffset? CertificateValidityEndDate { get; set; }
        public KeyMediaTypes KeyMediaType { get; set; }
        public IssueTypes IssueType { get; set; }
        public OrderStatus Status { get; set; }
        public string CryptoDeviceManufacturer { get; set; }
        public string CryptoDeviceModel { get; set; }
        public CryptoDeviceProviders? CryptoDeviceProvider { get; set; }
        public string CryptoDeviceSerialNumber { get; set; }
        public DateTimeOffset? RevocationDate { get; set; }
        public string CertificationAuthorityName { get; set; }
        public string RegistrationAuthorityName { get; set; }
        public DateTimeOffset? MaxConfirmationDate { get; set; }
        public bool HasConfirmation { get; set; }
        /// <summary>
        /// Written as a single field: each reason is translated and the texts are joined with " |
        /// ", so two reasons become "first | second"; an empty list writes an empty field and a
        /// null list falls back to default conversion.
        /// </summary>
        public List<ConfirmationRequirementReasons> ConfirmationRequirementReasons { get; set; }
        public string Cei { get; set; }
        public string Caepf { get; set; }
        public string Nis { get; set; }
        public DateTimeOffset? VideoconferenceCreationDate { get; set; }
        public DateTimeOffset? VideoconferenceRecordingStartDate { get; set; }
        public DateTimeOffset? VideoconferenceRecordingEndDate { get; set; }
        /// <summary>
        /// These two setters are internal, so only code in this assembly assigns the flags; writing
        /// needs only the public getters.
        /// </summary>
        public bool HasCnh { get; internal set; }
        public bool CnhWasUploaded { get; internal set; }
    }

    /// <summary>
    /// Mapeamento das colunas do CSV para suportar localização.
    /// </summary>
    public class OrdersReportCsvModelMap : ClassMap<OrdersReportCsvModel>
    {
        /// <summary>
        /// Labels supplies the texts inserted into identifier headers and the localizer supplies
        /// the rest; the same localizer is handed to the list converter, so reason texts come from
        /// the same resource set as the headers.
        /// </summary>
        public OrdersReportCsvModelMap(IStringLocalizer<ReportsService> localizer, Labels labels)
        {
            // The LocalizedString from the indexer converts implicitly to the string Name expects;
            // lines that pass format arguments read .Value, which gives the same type.
            Map(m => m.OrderNumber).Name(localizer["OrderNumber"]);
            Map(m => m.Id).Name(localizer["Id"]);
            Map(m => m.CreationDate).Name(localizer["CreationDate"]);
            Map(m => m.Name).Name(localizer["Name"]);
            // labels.HolderIdentifier is applied as a format argument to the "Identifier" resource
            // text, so this header can carry the configured label for the holder identifier.
            Map(m => m.Identifier).Name(localizer["Identifier", labels.HolderIdentifier].Value);
            Map(m => m.OrganizationName).Name(localizer["OrganizationName"]);
            Map(m => m.OrganizationIdentifier).Name(localizer["OrganizationIdentifier", labels.CompanyIdentifier].Value);
            Map(m => m.IdentificationType).Name(localizer["IdentificationType"]);
            Map(m => m.IdentificationNumber).Name(localizer["IdentificationNumber"]);
            Map(m => m.IdentificationExpediter).Name(localizer["IdentificationExpediter"]);
            Map(m => m.IdentificationState).Name(localizer["IdentificationState"]);
            Map(m => m.BirthDate).Name(localizer["BirthDate"]);
            Map(m => m.Phone).Name(localizer["Phone"]);
            Map(m => m.EmailAddress).Name(localizer["EmailAddress"]);
            Map(m => m.AlternativePhone).Name(localizer["AlternativePhone"]);
            Map(m => m.AlternativeEmailAddress).Name(localizer["AlternativeEmailAddress"]);
            Map(m => m.CertificateType).Name(localizer["CertificateType"]);
            Map(m => m.HolderTypeName).Name(localizer["HolderTypeName"]);
            Map(m => m.ValidityYears).Name(localizer["ValidityYears"]);
            Map(m => m.ValidityMonths).Name(localizer["ValidityMonths"]);
            Map(m => m.ValidityDays).Name(localizer["ValidityDays"]);
            Map(m => m.SerialNumber).Name(localizer["SerialNumber"]);
            Map(m => m.ValidationAgentName).Name(localizer["ValidationAgentName"]);
            // The validation and confirmation agent identifier headers both take
            // labels.UserIdentifier, so the two columns change together with that label.
            Map(m => m.ValidationAgentIdentifier).Name(localizer["ValidationAgentIdentifier", labels.UserIdentifier].Value);
            Map(m => m.ValidationDate).Name(localizer["ValidationDate"]);
            Map(m => m.ConfirmationAgentName).Name(localizer["ConfirmationAgentName"]);
            Map(m => m.ConfirmationAgentIdentifier).Name(localizer["ConfirmationAgentIdentifier", labels.UserIdentifier].Value);
            Map(m => m.ConfirmationDate).Name(localizer["ConfirmationDate"]);
            Map(m => m.CertificateValidityStartDate).Name(localizer["CertificateValidityStartDate"]);
            Map(m => m.CertificateValidityEndDate).Name(localizer["CertificateValidityEndDate"]);
            // KeyMediaType, IssueType and Status are enums mapped with no converter, so they do
            // not pass through LocalizedEnumConverter here.
            Map(m => m.KeyMediaType).Name(localizer["KeyMediaType"]);
            Map(m => m.IssueType).Name(localizer["IssueType"]);
            Map(m => m.Status).Name(localizer["Status"]);
            Map(m => m.CryptoDeviceManufacturer).Name(localizer["CryptoDeviceManufacturer"]);
            Map(m => m.CryptoDeviceModel).Name(localizer["CryptoDeviceModel"]);
            Map(m => m.CryptoDeviceProvider).Name(localizer["CryptoDeviceProvider"]);
            Map(m => m.CryptoDeviceSerialNumber).Name(localizer["CryptoDeviceSerialNumber"]);
            Map(m => m.RevocationDate).Name(localizer["RevocationDate"]);
            Map(m => m.CertificationAuthorityName).Name(localizer["CertificationAuthorityName"]);
            Map(m => m.RegistrationAuthorityName).Name(localizer["RegistrationAuthorityName"]);
            Map(m => m.MaxConfirmationDate).Name(localizer["MaxConfirmationDate"]);
            Map(m => m.HasConfirmation).Name(localizer["HasConfirmation"]);
            // This is the only mapping with an explicit converter; each reason's key is the enum
            // type name, a dot and the member name, with the member name used when the resource is
            // missing.
            Map(m => m.ConfirmationRequirementReasons).Name(localizer["ConfirmationRequirementReasons"]).TypeConverter(new LocalizedEnumListConverter(localizer));
            Map(m => m.Cei).Name(localizer["Cei"]);
            Map(m => m.Caepf).Name(localizer["Caepf"]);
            Map(m => m.Nis).Name(localizer["Nis"]);
            Map(m => m.VideoconferenceCreationDate).Name(localizer["VideoconferenceCreationDate"]);
            Map(m => m.VideoconferenceRecordingStartDate).Name(localizer["VideoconferenceRecordingStartDate"]);
            Map(m => m.VideoconferenceRecordingEndDate).Name(localizer["VideoconferenceRecordingEndDate"]);
            // These boolean flags are written with CsvHelper's default conversion and are not
            // translated by this map.
            Map(m => m.HasCnh).Name(localizer["HasCnh"]);
            Map(m => m.CnhWasUploaded).Name(localizer["CnhWasUploaded"]);
        }
    }
}
