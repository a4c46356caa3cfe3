/*
 * Converts a PKAlgorithm to its KeyTypes value, supporting only RSA and EC and throwing for any
 * other.
 */
using Melsano.Amplia.Api;

namespace Melsano.Pki;

public static class PKAlgorithmExtensions
{
    public static KeyTypes ToKeyType(this PKAlgorithm pkAlg)
    {
        if (pkAlg == PKAlgorithm.RSA)
            return KeyTypes.RSA;

        if (pkAlg == PKAlgorithm.EC)
            return KeyTypes.EC;

        throw new Exception("Cannot cast a '" + pkAlg.Name + "' PKAlgorithm into the KeyTypes enum");
    }
}
