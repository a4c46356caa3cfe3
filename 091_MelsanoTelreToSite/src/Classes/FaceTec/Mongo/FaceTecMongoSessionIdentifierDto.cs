/*
 * Holds a session's ObjectId together with its call data path, the call date as a DateTimeOffset,
 * and an external database reference id.
 */
using MongoDB.Bson;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Mongo;

public class FaceTecMongoSessionIdentifierDto
{
    public ObjectId Id { get; set; }
    
    public string CallDataPath { get; set; }
    
    public DateTimeOffset CallDataDate { get; set; }
    
    public string ExternalDatabaseRefId { get; set; }
}
