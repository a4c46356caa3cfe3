/*
 * Pairs an algorithm name with a hash value string; both are null until assigned.
 */
namespace Melsano.Scanner.Api;

public class HashAlgorithmAndValueModel
{
    public string Algorithm {get;set;} = null!;
    public string Value {get;set;} = null!;
}
