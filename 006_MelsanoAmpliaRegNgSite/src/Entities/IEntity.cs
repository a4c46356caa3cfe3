using Melsano.AmpliaRegNg.Api;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public interface IEntity : IHasId
{
    // Entidades que implementarem esta interface precisam ter sua propriedade Id migrada para uma Guid!

    EntityTypes EntityType { get; }

    #region Access Control

    /// <summary>
    /// This property works as a discriminator which allows finding the permission set that this entity type should be checked against.
    /// If null, this entity has no direct link to a subscription and will have its access checked based on the entityBag.
    /// </summary>
    SubscriptionSpecifier SubscriptionSpecifier { get; }

    #endregion
}
