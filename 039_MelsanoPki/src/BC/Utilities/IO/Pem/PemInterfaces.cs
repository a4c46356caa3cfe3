/*
 * Contracts to produce a PemObject and to turn one into another object.
 */
namespace BC.Utilities.IO.Pem {

internal interface PemObjectGenerator {
    PemObject Generate();
}

internal interface PemObjectParser {
    object ParseObject(PemObject obj);
}
}
