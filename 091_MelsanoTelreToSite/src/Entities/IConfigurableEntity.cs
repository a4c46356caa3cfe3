/*
 * Shared shape of entities identified by a Guid, with an internal name and a display name.
 */
using System;

namespace Melsano.TelreTo.Site.Entities;

public interface IConfigurableEntity
{
    Guid Id { get; set; }
    string Name { get; set; }
    string DisplayName { get; set; }
}
