/*
 * Abstract agent binding the generic base to site subscription, role and entity types, adding
 * document navigations.
 */
#region

using Melsano.Signer.Api;
using Melsano.Spa.Engine.Entities;

#endregion

namespace Melsano.Signer.Site.Entities;

public abstract class Agent : Agent<Subscription, SubscriptionAccess, EntityTypes,
    Roles, RootRoles>
{
    public List<Document> CreatedDocuments { get; set; } = null!;
    public List<FolderAccess> FolderAccesses { get; set; } = null!;
}
