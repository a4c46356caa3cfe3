/*
 * Certificate issuing start failures: InvalidCsr is 1 and BadKeySize is 2.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public enum StartCertificateIssuingFailures
    {
        InvalidCsr = 1,
        BadKeySize
    }
}
