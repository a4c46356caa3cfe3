/*
 * Describes a stored document by id, hash, file name, size and type, with optional metadata
 * blocks; Hash, FileName and ContentType are null until set despite their non-nullable types.
 */
using System;

namespace Melsano.Scanner.Api.Documents;

public class DocumentModel
{
    public Guid Id {get;set;}
    public HashAlgorithmAndValueModel Hash {get;set;} = null!;
    public string FileName {get;set;} = null!;
    public long ContentLength {get;set;}
    public string ContentType {get;set;} = null!;
    public DescriptiveMetadata? DescriptiveMetadata {get;set;}
    public AdministrativeMetadata? AdministrativeMetadata {get;set;}
    public string? Uid {get;set;}
}
