/*
 * Reports whether a key type is a public-key algorithm; only RSA and EC are.
 */
namespace Melsano.Amplia.Api;

public static class KeyTypeExtensions
{
    public static bool IsPublicKeyAlgorithm(this KeyTypes type)
    {
        return type switch
        {
            KeyTypes.RSA => true,
            KeyTypes.EC => true,
            _ => false,
        };
    }
}
