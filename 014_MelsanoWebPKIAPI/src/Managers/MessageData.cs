/*
 * Carries one encrypted message for the cloud session, tagged with a request id; Type and Format
 * return the same fixed values for every instance.
 */
namespace Melsano.WebPKI.API.Managers {
    public class MessageData {
        #region Public Properties

        public string Type {
            get {
                return t.A(1677250493);
            }
        }

        public int Format {
            get {
                return 0;
            }
        }

        public string Id { get; set; }

        public byte[] Content { get; set; }

        #endregion Public Properties
    }
}
