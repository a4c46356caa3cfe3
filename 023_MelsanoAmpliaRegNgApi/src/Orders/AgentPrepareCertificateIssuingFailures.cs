/*
 * Two agent failures with no explicit values: WrongSecret is 0, OrderLocked 1.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public enum AgentPrepareCertificateIssuingFailures
    {
        WrongSecret,
        OrderLocked
    }
}
