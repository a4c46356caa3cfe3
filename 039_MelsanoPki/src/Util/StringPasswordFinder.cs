/*
 * Supplies a fixed string as the BouncyCastle password, returning a new char array on each call.
 */
using System.Linq;
using BCOpenSsl = Org.BouncyCastle.OpenSsl;

namespace Melsano.Pki.Util
{
	internal class StringPasswordFinder : BCOpenSsl.IPasswordFinder
	{
		private readonly string password;

		public StringPasswordFinder(string password)
		{
			this.password = password;
		}

		public char[] GetPassword()
		{
			return this.password.ToArray();
		}
	}
}
