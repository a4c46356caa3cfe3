/*
 * Full detail of a SAF occurrence: number, flags, the AR and AC entities, certificate and location
 * data, informant, the person with company and features, attachments, documents, codename,
 * diligences and a validation value. Lookup-style members reuse SafEntitySummary.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Saf
{
    public class SafOccurrenceModel
    {
        /// <summary>
        /// The unique occurrence identifier.
        /// </summary>
        public Guid Id { get; set; }
        
        /// <summary>
        /// The top identification status for the occurrence informant.
        /// </summary>
        public bool Top { get; set; }
        
        /// <summary>
        /// The occurrence number.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// PendingSync and PendingProcess are plain bools here, while the list search takes them as
        /// bool? filters.
        /// </summary>
        public bool PendingSync { get; set; }

        public bool PendingProcess { get; set; }
        
        /// <summary>
        /// Registration authority summary.
        /// </summary>
        public SafEntitySummary AR { get; set; }

        /// <summary>
        /// Uses the same SafEntitySummary shape as AR.
        /// </summary>
        public SafEntitySummary AC { get; set; }

        /// <summary>
        /// Type and CertificateType are plain strings, unlike the SafEntitySummary members.
        /// </summary>
        public string Type { get; set; }

        public string CertificateNumber { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Description { get; set; }

        public DateTime? Date { get; set; }

        public string InformantName { get; set; }

        public string InformantCpf { get; set; }

        public string CertificateType { get; set; }

        public SafOccurrencePersonSummary Person { get; set; }

        public List<SafOccurrenceAttachmentSummary> Attachments { get; set; }

        public List<SafOccurrenceDocumentSummary> Documents { get; set; }

        /// <summary>
        /// Codename is an entity reference rather than text, so it carries an Id, type, name and
        /// code.
        /// </summary>
        public SafEntitySummary Codename { get; set; }

        public List<SafOccurrenceDiligenceSummary> Diligences { get; set; }

        /// <summary>
        /// Nullable, so an occurrence can carry no validation value.
        /// </summary>
        public int? Validation { get; set; }
    }
    
    /// <summary>
    /// One attachment whose raw bytes are held inline in Content, so the file travels with the
    /// occurrence.
    /// </summary>
    public class SafOccurrenceAttachmentSummary
    {
        public string Description { get; set; }

        public string Name { get; set; }

        public SafEntitySummary Type { get; set; }

        public byte[] Content { get; set; }
    }

    /// <summary>
    /// Identity document tied to the occurrence. Its type and issuing authority are entity
    /// references; the other fields are text, nullable dates or a nullable copy number.
    /// </summary>
    public class SafOccurrenceDocumentSummary
    {
        public SafEntitySummary Type { get; set; }

        public SafEntitySummary IssuingAuthority { get; set; }

        public string Book { get; set; }

        public string Page { get; set; }

        public string FirstNumber { get; set; }

        public string SecondNumber { get; set; }

        public string OtherNumber { get; set; }

        public string OtherDescription { get; set; }

        public string State { get; set; }

        public string Country { get; set; }

        public DateTime? IssueDate { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public int? CopyNumber { get; set; }

        public DateTime? FirstLicenseDate { get; set; }
    }

    /// <summary>
    /// Inherits Id, Type, Name and Code from SafEntitySummary and adds a three-state Result: true,
    /// false, or null when none is set.
    /// </summary>
    public class SafOccurrenceDiligenceSummary : SafEntitySummary
    {
        public bool? Result { get; set; }
    }

    /// <summary>
    /// Person linked to the occurrence, with contact data, an optional company and the selected
    /// feature values.
    /// </summary>
    public class SafOccurrencePersonSummary
    {
        public string Cpf { get; set; }
        
        public string Name { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public DateTime? BirthDate { get; set; }

        public SafOccurrenceCompanySummary Company { get; set; }

        public List<SafFeatureValueModel> Features { get; set; }
    }

    /// <summary>
    /// Company data held as plain strings, including its Cnpj and Cnae.
    /// </summary>
    public class SafOccurrenceCompanySummary
    {
        public string Cnpj { get; set; }

        public string Abbreviation { get; set; }

        public string Address { get; set; }

        public string Complement { get; set; }

        public string ZipCode { get; set; }

        public string Name { get; set; }

        public string Landline { get; set; }

        public string Phone { get; set; }

        public string Cnae { get; set; }

        public string City { get; set; }

        public string State { get; set; }
    }

}
