/*
 * Adapts the Melsano.Pki timestamp requester for PKI Express. Each constructor fixes an
 * authentication method and its credentials. GetTimestamp builds a new
 * Melsano.Pki.TimestampRequester for that method on every call and turns request failures into a
 * CommandException with TimestampAuthorityNotAvailable, which the command layer reports as a
 * return code.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using System;
using System.Net;

namespace Melsano.PkiExpress {
    internal class TimestampRequester : ITimestampRequester {

        /// <summary>
        /// Without credentials the method defaults to None, and no authentication is sent.
        /// </summary>
        public TimestampRequester(string url, AuthenticationMethods authMethod = AuthenticationMethods.None) {
            this.Url = url;
            this.AuthenticationMethod = authMethod;
        }

        public TimestampRequester(string url, PKCertificateWithKey certificate) : this(url, AuthenticationMethods.MutualSSL) {
            this.Certificate = certificate;
        }

        public TimestampRequester(string url, string username, string password) : this(url, AuthenticationMethods.Basic) {
            this.Username = username;
            this.Password = password;
        }


        public TimestampRequester(string url, string token) : this(url, AuthenticationMethods.OAuthBearerToken) {
            this.OAuthBearerToken = token;
        }


        #region ITimestampRequester Members

        public string Url { get; set; }

        public PKCertificateWithKey Certificate { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string OAuthBearerToken { get; set; }

        public AuthenticationMethods AuthenticationMethod { get; set; }

        public virtual CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest) {
            // The requester is built before the try, so an invalid Url or an unsupported method
            // raises its own exception rather than a CommandException.
            var requester = this.getUnderlyingRequester();
            try {
                return requester.GetTimestamp(digest);
            } catch (TimestampRequestException ex) {
                // The TSA answered with a failure, and its FailureInfo goes into the message.
                throw new CommandException(string.Format("The TSA '{0}' returned the error {1}", Url, ex.FailureInfo), ReturnCodes.TimestampAuthorityNotAvailable);
            } catch (Exception) {
                // Any other failure of the request is reported as a connection problem with a hint
                // about the proxy setting.
                throw new CommandException("Error connecting to the TSA: " + Url + "\nHave you set a proxy? (see `pkie config`)\nOr maybe the TSA is unavailable and you might have to wait for it to get back online.", ReturnCodes.TimestampAuthorityNotAvailable);
            }
        }

        /// <summary>
        /// Chooses the overload from AuthenticationMethod as it is at call time, so changing the
        /// property after construction changes it. Basic wraps Username and Password in a
        /// NetworkCredential even when they are null.
        /// </summary>
        Pki.TimestampRequester getUnderlyingRequester() {
            switch (this.AuthenticationMethod) {
                case AuthenticationMethods.None:
                    return new Pki.TimestampRequester(new Uri(Url));

                case AuthenticationMethods.MutualSSL:
                    return new Pki.TimestampRequester(new Uri(Url), Certificate);

                case AuthenticationMethods.Basic:
                    return new Pki.TimestampRequester(new Uri(Url), new NetworkCredential(this.Username, this.Password));

                case AuthenticationMethods.OAuthBearerToken:
                    return new Pki.TimestampRequester(new Uri(Url), this.OAuthBearerToken);

                default:
                    throw new Exception("Unsupported authentication method: " + this.AuthenticationMethod);
            }
        }

        #endregion
    }
}
