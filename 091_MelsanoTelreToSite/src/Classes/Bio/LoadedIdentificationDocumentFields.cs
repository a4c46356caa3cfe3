/*
 * Holds identification document fields loaded from storage and converts them three ways.
 * FromStorageData copies a stored record field by field, and ToStorageData writes all eleven
 * values back unchanged. ToModel alone alters data: it maps the "UNSET" country sentinel to null,
 * resolves a document type from the raw DocumentType string, and fills a blank full name from the
 * first and last names.
 */
using System;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Services.Bio;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class LoadedIdentificationDocumentFields {
    public string? DocumentCountry { get; set; }
    public string? DocumentType { get; set; }
    public string? FullName { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Cpf { get; set; }
    public string? IdNumber { get; set; }
    public string? IdNumber2 { get; set; }
    public DateTimeOffset? DateOfBirth { get; set; }
    public DateTimeOffset? DateOfIssue { get; set; }
    public DateTimeOffset? DateOfExpiration { get; set; }

    /// <summary>
    /// The raw DocumentType is kept alongside the resolved Type, so the model carries both the
    /// source string and its mapped value.
    /// </summary>
    public IdentificationDocumentFields ToModel() {
        return new IdentificationDocumentFields {
            DocumentCountry = getDocumentCountry(),
            DocumentType = DocumentType,
            Type = IdentificationDocumentTypeResolver.Resolve(DocumentType),
            FullName = getFullName(),
            FirstName = FirstName,
            LastName = LastName,
            Cpf = Cpf,
            IdNumber = IdNumber,
            IdNumber2 = IdNumber2,
            DateOfBirth = DateOfBirth,
            DateOfIssue = DateOfIssue,
            DateOfExpiration = DateOfExpiration,
        };
    }

    /// <summary>
    /// No normalization happens here, so a storage round trip keeps the "UNSET" country and the raw
    /// FullName that ToModel rewrites.
    /// </summary>
    public IdentificationDocumentFieldsStorageData ToStorageData() {
        return new IdentificationDocumentFieldsStorageData {
            DocumentCountry = DocumentCountry,
            DocumentType = DocumentType,
            FullName = FullName,
            FirstName = FirstName,
            LastName = LastName,
            Cpf = Cpf,
            IdNumber = IdNumber,
            IdNumber2 = IdNumber2,
            DateOfBirth = DateOfBirth,
            DateOfIssue = DateOfIssue,
            DateOfExpiration = DateOfExpiration,
        };
    }

    /// <summary>
    /// A null record yields null, not an empty instance, so callers must null-check the result.
    /// </summary>
    public static LoadedIdentificationDocumentFields? FromStorageData(IdentificationDocumentFieldsStorageData? data) {
        if (data == null) return null;

        return new LoadedIdentificationDocumentFields {
            DocumentCountry = data.DocumentCountry,
            DocumentType = data.DocumentType,
            FullName = data.FullName,
            FirstName = data.FirstName,
            LastName = data.LastName,
            Cpf = data.Cpf,
            IdNumber = data.IdNumber,
            IdNumber2 = data.IdNumber2,
            DateOfBirth = data.DateOfBirth,
            DateOfIssue = data.DateOfIssue,
            DateOfExpiration = data.DateOfExpiration,
        };
    }

    /// <summary>
    /// Normalizes the "UNSET" sentinel for <see cref="DocumentCountry"/> back to null.
    /// </summary>
    private string? getDocumentCountry() {
        // Trimmed and case-insensitive, so " unset " also becomes null; any other value, including
        // empty or whitespace, is returned as is.
        if (string.Equals(DocumentCountry?.Trim(), "UNSET", StringComparison.OrdinalIgnoreCase)) return null;
        return DocumentCountry;
    }

    /// <summary>
    /// Returns the raw source full name when present, otherwise synthesizes "First Last" from the split name components.
    /// </summary>
    private string? getFullName() {
        // A whitespace-only FullName counts as missing; a non-blank one is returned untrimmed.
        if (!string.IsNullOrWhiteSpace(FullName)) return FullName;
        // Both parts must be non-blank, otherwise the result is null. Example: FirstName " Ana "
        // and LastName "Silva" give "Ana Silva".
        if (!string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName)) {
            return FirstName.Trim() + " " + LastName.Trim();
        }
        return null;
    }
}
