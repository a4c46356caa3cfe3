/*
 * Abstract base for pre-approved order parameters; subclasses fix Format to their certificate
 * format.
 */
using Melsano.Amplia.Api;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	[SuppressMessage("Usage", "SA1402:FileMayOnlyContainASingleType", Justification = "Intencional")]
	public abstract class CreatePreApprovedOrderParameters
	{
		public abstract CertificateFormats Format { get; }
	}
}
