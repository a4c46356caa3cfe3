/*
 * Exception carrying a ValidationResults, with message "Validation failed: " followed by its
 * Summary; vr must be non-null.
 */
using Melsano.WebPki.MobileSdk.Models;
using System;

namespace Melsano.WebPki.MobileSdk.Models
{
	class ValidationException : Exception
	{
		public ValidationResults ValidationResults{get; private set;}

		public ValidationException(ValidationResults vr) : base("Validation failed: " + vr.Summary)
		{
			ValidationResults = vr;
		}
	}
}
