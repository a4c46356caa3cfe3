/*
 * Device categories with integer values starting at 1, each paired with a short string code
 * through the Code attribute.
 */
using Melsano.DataAnnotations;

namespace Melsano.Audit.Api
{
    public enum DeviceTypes
    {
        /// <summary>
        /// Zero is not a member, so a default DeviceTypes value matches no category.
        /// </summary>
        [Code("OTHER")]
        Other = 1,
        [Code("MOUSE")]
        Mouse = 2,
        [Code("WEBCAM")]
        Webcam = 3,
        [Code("KEYBRD")]
        Keyboard = 4,
        [Code("BIOSNS")]
        BiometricSensor = 5,
        [Code("PRINTR")]
        Printer = 6,
        [Code("AUDDEV")]
        AudioDevice = 7
    }
}
