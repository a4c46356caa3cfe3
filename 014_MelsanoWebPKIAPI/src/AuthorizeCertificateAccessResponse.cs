/*
 * Plain data holder for a certificate access prompt's outcome: whether access was authorized and
 * whether the user chose not to be asked again.
 */
namespace Melsano.WebPKI.API {
   public class AuthorizeCertificateAccessResponse {
      private bool _authorized;
      private bool _dontAskAgain;

      public bool Authorized {
         get {
            return _authorized;
         }
         set {
            _authorized = value;
         }
      }

      public bool DontAskAgain {
         get {
            return _dontAskAgain;
         }
         set {
            _dontAskAgain = value;
         }
      }
   }
}
