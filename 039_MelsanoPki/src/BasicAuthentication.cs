using System;
using System.Text;

namespace Melsano.Pki
{
    /// <summary>
    /// HTTP basic authentication encapsulation.
    /// </summary>
    internal class BasicAuthentication
    {
        private readonly string _username;
        private readonly string _password;

        public BasicAuthentication(string username, string password)
        {
            _username = username;
            _password = password;
        }

        public string Username
        {
            get { return this._username; }
        }

        public string Password
        {
            get { return this._password; }
        }

        /// <summary>
        /// Gets the encoded credentials (i.e., without the authentication scheme).
        /// </summary>
        /// <returns>The encoded credentials.</returns>
        public string GetEncoded()
        {
            // Builds the "user:password" text as UTF-8 and Base64-encodes it; the scheme prefix is
            // added by the caller.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(this.Username + ":" + this.Password));
        }
    }
}
