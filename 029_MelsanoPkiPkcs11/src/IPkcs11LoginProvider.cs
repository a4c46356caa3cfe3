using System;

namespace Melsano.Pki.Pkcs11 {
	/// <summary>
	/// Login may run several times after failures, and each executeLogin call consumes a token
	/// attempt, so retries should stop before the token locks.
	/// </summary>
	public interface IPkcs11LoginProvider {

		/// <summary>
		/// Performs login on a Pkcs11Manager object.
		/// The actual login attempt is performed by an Pkcs11Manager, throught its 
		/// executeLogin delegate.
		/// This method may be called more than once if the login fails.
		/// </summary>
		/// <param name="updateTokenInfo">
		/// A method which retrieves information about the current token.
		/// Pkcs11TokenNotPresentException is thrown if the this method 
		/// detects the device was removed or reset by the user.
		/// </param>
		/// <param name="executeLogin">
		/// A method which executes a login attempt for the current token.
		/// This method consumes a PKCS#11 login attempt.
		/// </param>
		void Login(Func<Pkcs11TokenInfo> updateTokenInfo, Func<string, LoginResult> executeLogin);
	}
}
