/*
 * Keeps one MongoClient per distinct connection string, so later calls with the same string reuse
 * the client already created.
 */
using System.Collections.Concurrent;
using MongoDB.Driver;

namespace Melsano.TelreTo.Site.Services;

public class MongoClientFactory
{
    private readonly ConcurrentDictionary<string, MongoClient> clients = new();

    public MongoClient GetClient(string connectionString) =>
        clients.GetOrAdd(connectionString, cs => new MongoClient(cs));
}
