using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

/// <summary>
/// Every value is a distinct power of two, so includes can be combined with OR. For example, Order
/// | Holder is 9. None (0) is the empty set. The next member must be 16.
/// </summary>
[Flags]
public enum DocumentValidationIncludes
{
    None = 0,
    Order = 1,
    RegistrationAuthority = 2,
    ActiveVideoConference = 4,
    Holder = 8,
}

/// <summary>
/// Um repositório (na verdade, um Unit of Work) que nos dá acesso ao banco de dados e a todas as entidades.
/// </summary>
/// <remarks>
/// Este repositório é criado para cada requisição, pois seu DbContext é scoped.
/// </remarks>
public interface IEntitiesRepository
{
    IAppDbContext Context { get; }


    #region Event --------------------------------------------------------------------------------------------------------------------------------------------------------------------------------

    (Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles> agentEvent, EventData eventData) AddEvent(
        Agent agent,
        EventTypes type,
        IEntity entity,
        string details = null,
        EventData data = null,
        bool logChanges = false
    );

    #endregion


    Task SaveChangesAsync();
}
