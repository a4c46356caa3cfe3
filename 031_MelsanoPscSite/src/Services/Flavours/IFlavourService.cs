/*
 * Exposes a flavour's configurable fields through one read-only property.
 */
using Melsano.Psc.Api.Configuration;

namespace Melsano.Psc.Site.Services.Flavours;

public interface IFlavourService {

    FieldsConfiguration ConfigurableFields { get; }
}
