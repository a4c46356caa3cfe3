/*
 * Persisted shape of identification document fields, mirroring LoadedIdentificationDocumentFields
 * property for property; values arrive without normalization, so the "UNSET" country sentinel and
 * blank full names can be stored.
 */
using System;

namespace Melsano.TelreTo.Site.Classes.Bio.Storage;

public class IdentificationDocumentFieldsStorageData {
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
}
