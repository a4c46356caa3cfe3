/*
 * Holds three PIN-status flags, all false until set.
 */
namespace Melsano.WebPKI.API {
    public class TokenLoginInfo {

        public TokenLoginInfo() {
        }

        public bool CountLow { get; set; }

        public bool FinalTry { get; set; }

        public bool PinLocked { get; set; }
    }
}
