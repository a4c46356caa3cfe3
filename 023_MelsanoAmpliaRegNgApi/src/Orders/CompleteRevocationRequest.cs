/*
 * Revocation completion request whose only field, State, is required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CompleteRevocationRequest
	{
		[Required]
		public string State { get; set; }
	}
}
