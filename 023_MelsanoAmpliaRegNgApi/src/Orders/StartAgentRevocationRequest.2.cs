using System.Collections.Generic;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.DataAnnotations;
using Melsano.Spa.Api;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parameters for order revocation
	/// </summary>
	public class StartAgentRevocationRequest
	{
		/// <summary>
		/// Reason for revokation
		/// </summary>
		[RequiredNonDefault]
		public OrderRevocationReasons Reason { get; set; }

		/// <summary>
		/// Detailed description
		/// </summary>
		[Required]
		[MaxLength(500)]
		public string Description { get; set; }

		/// <summary>
		/// Opcional - Descrição breve da razão, para melhor entendimento do usuário
		/// </summary>
		[MaxLength(50)]
		public string ReasonDesc { get; set; }
		/// <summary>
		/// Attached files
		/// </summary>
		public List<UploadModel> Files { get; set; }

		/// <summary>
		/// Agent certificate
		/// </summary>
		public byte[] AgentCertificate { get; set; }
	}
}
