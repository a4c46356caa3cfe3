/*
 * Carries signature bytes; Required rejects a null array.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Scanner.Api.ScanProcedure;

public class CompleteSignatureRequest
{
    [Required]
    public byte[] Signature {get;set;} = null!;
}
