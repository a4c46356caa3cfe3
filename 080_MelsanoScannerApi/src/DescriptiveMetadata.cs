/*
 * Descriptive document metadata checked by data-annotation attributes, in which Title, Keywords,
 * Creator and DocumentType are required and string caps run from 50 to 200 characters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Scanner.Api;

public class DescriptiveMetadata
{
    [Required]
    [MaxLength(200)]
    public string Title {get;set;} = null!;
    /// <summary>
    /// Required rejects a null list but lets an empty one through.
    /// </summary>
    [Required]
    public List<string> Keywords {get;set;} = null!;
    [Required]
    [MaxLength(200)]
    public string Creator {get;set;} = null!;
    /// <summary>
    /// The pattern takes four digits, optionally followed by "-dd" twice, so accepted values are 4,
    /// 7 or 10 characters long.
    /// </summary>
    [RegularExpression("^\\d{4}(-\\d{2})?(-\\d{2})?$")]
    public string? DateCreated {get;set;}
    [MaxLength(200)]
    public string? LocationCreated {get;set;}
    [MaxLength(100)]
    public string? Classification {get;set;}
    [Required]
    [MaxLength(100)]
    public string DocumentType {get;set;} = null!;
    public Destinations? Destination {get;set;}
    [MaxLength(50)]
    public string? Genre {get;set;}
    [MaxLength(100)]
    public string? StoragePeriod {get;set;}
}
