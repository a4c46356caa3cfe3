using System;
using System.Net;
namespace Melsano.WebPKI.API
{
    /// <summary>
    /// Interface of network credential stores
    /// </summary>
    public interface INetworkCredentialStore
    {
        
		/// <summary>
        /// Save a network credential
        /// </summary>
        /// <param name="uri">URI of the new credential</param>
        /// <param name="networkCredential">Credential of the network credential</param>
        void Save(Uri uri, NetworkCredential networkCredential);

        /// <summary>
        /// Clear a network credential
        /// </summary>
        /// <param name="uri">Uri of the network credential to be cleared</param>
        void Clear(Uri uri);

        /// <summary>
        /// Read a network credential
        /// </summary>
        /// <param name="uri">URI of the network credential</param>
        /// <returns>Credentials for the specified URI, or null if no credential is saved</returns>
        NetworkCredential Load(Uri uri);
        
    }
}
