using CsvHelper.Configuration.Attributes;
using Melsano.AmpliaRegNg.Api;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes.Csv
{
    /// <summary>
    /// Modelo para exportação de dispositivos em formato CSV.
    /// </summary>
    public class DeviceCsvModel
    {
        /// <summary>
        /// Apelido do dispositivo.
        /// </summary>
        [Name("Apelido")]
        public string? Alias { get; set; }

        /// <summary>
        /// Status do dispositivo.
        /// </summary>
        [Name("Status")]
        public DeviceStatus Status { get; set; }

        /// <summary>
        /// Nome do agente de registro.
        /// </summary>
        [Name("Nome do agente")]
        public string? AgentName { get; set; }

        /// <summary>
        /// Identificador do agente de registro (CPF).
        /// </summary>
        [Name("CPF do agente")]
        public string? AgentIdentifier { get; set; }

        /// <summary>
        /// Autoridade certificadora.
        /// </summary>
        [Name("Autoridade certificadora")]
        public string? CertificationAuthority { get; set; }

        /// <summary>
        /// Autoridade de registro.
        /// </summary>
        [Name("Autoridade de registro")]
        public string? RegistrationAuthority { get; set; }

        /// <summary>
        /// Local de atendimento.
        /// </summary>
        [Name("Local de atendimento")]
        public string? ServicePlace { get; set; }

        /// <summary>
        /// Endereço IP do dispositivo.
        /// </summary>
        [Name("Endereço IP")]
        public string? IpAddress { get; set; }

        /// <summary>
        /// User-Agent do dispositivo.
        /// </summary>
        [Name("Navegador/dispositivo")]
        public string? UserAgent { get; set; }

        /// <summary>
        /// Latitude geográfica.
        /// </summary>
        [Name("Latitude")]
        public double? Latitude { get; set; }

        /// <summary>
        /// Longitude geográfica.
        /// </summary>
        [Name("Longitude")]
        public double? Longitude { get; set; }

        /// <summary>
        /// Precisão da localização em metros.
        /// </summary>
        [Name("Precisão da localização (m)")]
        public double? Accuracy { get; set; }

        /// <summary>
        /// Thumbprint do certificado digital.
        /// </summary>
        [Name("Thumbprint do certificado")]
        public string? CertificateThumbprint { get; set; }

        /// <summary>
        /// Data de criação do registro.
        /// </summary>
        [Name("Data de solicitação")]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Data da última atualização.
        /// </summary>
        [Name("Data de última atualização")]
        public DateTimeOffset UpdateDate { get; set; }

        /// <summary>
        /// Data de importação do certificado.
        /// </summary>
        [Name("Data de importação do certificado")]
        public DateTimeOffset? CertificateImportDate { get; set; }

        /// <summary>
        /// Data da última auditoria.
        /// </summary>
        [Name("Data da última auditoria")]
        public DateTimeOffset? AuditDate { get; set; }

        /// <summary>
        /// Data limite da próxima auditoria.
        /// </summary>
        [Name("Data limite da próxima auditoria")]
        public DateTimeOffset? AuditDueDate { get; set; }

        /// <summary>
        /// Status da auditoria.
        /// </summary>
        [Name("Status da auditoria")]
        public DeviceAuditStatus? AuditStatus { get; set; }
    }
}
