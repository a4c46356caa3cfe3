/*
 * Optional preset document type of up to 100 characters, with a read-only flag that defaults to
 * false.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Scanner.Api;

public class MetadataPresets
{
    [MaxLength(100)]
    public string? DocumentType {get;set;}
    public bool DocumentTypeIsReadonly {get;set;} = false;
}
