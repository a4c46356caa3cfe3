/*
 * Request body holding one face-biometrics file, which the Required attribute makes
 * data-annotation validation reject when null.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class OrderFlagAsSuspectRequest
	{
		[Required]
		public FileModel FaceBiometrics
		{
			get;
			set;
		}
	}
}
