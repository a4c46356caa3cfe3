/*
 * Id and name of a document creator, with an IsIntegration flag.
 */
using System;

namespace Melsano.Signer.Api.Organizations
{
	public class DocumentCreatorModel
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public bool IsIntegration { get; set; }
	}
}
