/*
 * Failures of completing a device enrollment. The implicit members run from 1 to 4, so the
 * explicit 5 to 8 never collide with them.
 */
namespace Melsano.AmpliaRegNg.Api.Devices
{
    public enum DeviceCompleteEnrollmentFailures
    {
        DevicePending = 1,
        DeviceSuspended,
        DeviceDisabled,
        DeviceDeclined,
        // Members the site (006) uses.
        DeviceIsDisabled = 5,
        DeviceIsNotApproved = 6,
        DeviceIsRejected = 7,
        DeviceIsSuspended = 8,
    }
}
