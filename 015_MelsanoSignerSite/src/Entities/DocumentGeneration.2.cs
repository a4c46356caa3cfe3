/*
 * Batch entity whose Type is fixed to DocumentGeneration, adding an optional target folder and a
 * required subscription link to the DocumentBatch base.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;


namespace Melsano.Signer.Site.Entities
{

	public class DocumentGeneration : DocumentBatch
	{
		public override BatchTypes Type
		{
			get { return BatchTypes.DocumentGeneration; }
		}
		public Folder Folder { get; set; }
		public Guid? FolderId { get; set; }
		public Subscription Subscription { get; set; }
		public Guid SubscriptionId { get; set; }



	}


}
