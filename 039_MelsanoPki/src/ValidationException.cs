using System;

namespace Melsano.Pki
{
	/// <summary>
	/// Represents an invalid signature validation.
	/// This exception is thrown when the _Validate()_ method is used to provide the validation results.
	/// </summary>
	public class ValidationException : Exception
	{
		private ValidationResults vr;

		/// <summary>
		/// Creates a new instance of the class.
		/// </summary>
		/// <param name="vr">ValidationResults carried in this exception.</param>
		public ValidationException(ValidationResults vr)
			: base(vr.ToString())
		{
			ValidationResults = vr;
		}

		/// <summary>
		/// Gets the ValidationResults carried in this exception.
		/// </summary>
		public ValidationResults ValidationResults
		{
			get { return vr; }
			private set { vr = value; }
		}
	}
}
