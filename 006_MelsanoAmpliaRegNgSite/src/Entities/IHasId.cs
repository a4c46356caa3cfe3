/*
 * Declares a read-only Guid Id for entities identified by one.
 */
namespace Melsano.AmpliaRegNg.Site.Entities;

public interface IHasId
{
    Guid Id { get; }
}
