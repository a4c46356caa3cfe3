/*
 * Registers a convention pack named "camelCase" that makes the MongoDB serializer write camel-case
 * element names for every type. Conventions apply when a class map is first built, so this must
 * run before any mapped type is serialized.
 */
using MongoDB.Bson.Serialization.Conventions;

namespace Melsano.TelreTo.Site.Services;

public static class MongoConventionPackConfigurator 
{
    public static void Configure()
    {
        IConventionPack conventionPack = new ConventionPack() {
            new CamelCaseElementNameConvention()
        };
        ConventionRegistry.Register(
            "camelCase", // pack name
            conventionPack,
            _ => true // apply to all classes/types
        );
    }
}
