/*
 * Contract for multiplying an elliptic-curve point by scalar k, given a PreCompInfo argument.
 */
namespace BC.Math.EC.Multiplier {

internal interface ECMultiplier {
    ECPoint Multiply(ECPoint p, BigInteger k, PreCompInfo preCompInfo);
}
}
