/*
 * The descriptive block is optional, while LocationScanned is required and capped at 200
 * characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Scanner.Api.ScanProcedure;

public class SubmitMetadataRequest
{
    public DescriptiveMetadata? DescriptiveMetadata {get;set;}
    public bool ScannedByDomesticGovernment {get;set;}
    [Required]
    [MaxLength(200)]
    public string LocationScanned {get;set;} = null!;
}
