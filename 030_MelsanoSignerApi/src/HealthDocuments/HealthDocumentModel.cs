/*
 * Models for submitting health document data (a professional and listed items) and for reporting
 * the outcome of validating a health document. A versioned response lists signature file URLs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Melsano.Signer.Api.Attributes;

namespace Melsano.Signer.Api.HealthDocuments
{
    public class HealthDocumentInfoModel
    {
        public string Name { get; set; }
        public DateTimeOffset SignatureDate { get; set; }
        public DocumentTypes Type { get; set; }
        public HealthProfessionalModel Professional { get; set; }
        public string Key { get; set; }
        public List<HealthItemModel> Items { get; set; }
    }

    public class HealthDocumentValidationModel
    {
        public HealthDocumentValidationModel()
        {
        }

        /// <summary>
        /// Sets only Error, leaving IsValid false and Info null, so new
        /// HealthDocumentValidationModel("x") reads as an invalid result.
        /// </summary>
        public HealthDocumentValidationModel(string error)
        {
            Error = error;
        }

        public bool IsValid { get; set; }
        public string Error { get; set; }
        public HealthDocumentInfoModel? Info { get; set; }
    }

    public class HealthProfessionalModel
    {
        [SwaggerExclude]
        public string Name { get; set; }

        /// <summary>
        /// Id and Region are required while Name is not, so a professional can be submitted with
        /// identifier and region alone.
        /// </summary>
        [Required]
        public string Id { get; set; }

        [Required]
        public string Region { get; set; }
    }

    public class HealthDocumentData
    {
        [Required]
        public HealthProfessionalModel Professional { get; set; }

        /// <summary>
        /// Not marked Required, so Items may be null.
        /// </summary>
        public List<HealthItemModel> Items { get; set; }
    }

    public class HealthItemModel
    {
        [Required]
        public string Name { get; set; }

        public string? Description { get; set; }

        public string? Description2 { get; set; }
    }

    public class HealthDocumentResponse
    {
        /// <summary>
        /// Initialized on construction, so a response reports this version unless code overwrites
        /// it.
        /// </summary>
        public string Version { get; set; } = "1.0.0";

        public HealthDocumentFilesModel? Prescription { get; set; }
    }

    public class HealthDocumentFilesModel
    {
        public List<HealthDocumentFileModel>? SignatureFiles { get; set; }
    }

    public class HealthDocumentFileModel
    {
        public string? Url { get; set; }
    }
}
