/*
 * A types use 1–4, S types 101–104, T types 303–304; Unknown is 0.
 */
namespace Melsano.Amplia.Api
{
    public enum PkiBrazilCertificateTypes
    {
        Unknown = 0,
        A1 = 1,
        A2 = 2,
        A3 = 3,
        A4 = 4,
        S1 = 101,
        S2 = 102,
        S3 = 103,
        S4 = 104,
        T3 = 303,
        T4 = 304
    }
}
