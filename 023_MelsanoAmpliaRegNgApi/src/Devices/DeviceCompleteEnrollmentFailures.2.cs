/*
 * Device enrollment failure states, numbered 1 to 4 in declared order.
 */
namespace Melsano.AmpliaRegNg.Api.Devices
{
    public enum DeviceCompleteEnrollmentFailures
    {
        DevicePending = 1,
        DeviceSuspended,
        DeviceDisabled,
        DeviceDeclined
    }
}
