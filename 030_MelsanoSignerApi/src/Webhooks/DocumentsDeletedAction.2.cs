/*
 * Says what deleted documents: organization, folder, or user or application; the default, 0, is
 * DeletedByOrganization.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Melsano.Signer.Api.Webhooks
{
	public enum DocumentsDeletedAction
	{
		DeletedByOrganization,
		DeletedByFolder,
		DeletedByUserOrApplication,
	}
}
