using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parameters for order alert unflagging
	/// </summary>
	public class UnflagAlertRequest
	{
		/// <summary>
		/// Unmarking description
		/// </summary>
		[MaxLength(500)]
		public string Description { get; set; }
	}
}
