using System;

namespace Melsano.Pki
{
	/// <summary>
	/// Exception thrown when an invalid parameter is passed.
	/// </summary>
	public class InvalidParameterException : Exception
	{
		/// <summary>
		/// Constructor with message.
		/// </summary>
		public InvalidParameterException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
		
		/// <summary>
		/// Constructor with message.
		/// </summary>
		public InvalidParameterException(string message)
			: base(message)
		{
		}
	}
}
