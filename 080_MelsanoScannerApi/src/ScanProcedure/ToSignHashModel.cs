/*
 * Algorithm name and raw hash bytes to be signed, both nullable.
 */
namespace Melsano.Scanner.Api.ScanProcedure;

public class ToSignHashModel
{
    public string? Algorithm {get;set;}
    public byte[]? Value {get;set;}
}
