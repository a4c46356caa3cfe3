namespace Melsano.TelreTo.Site.Configuration
{
    /// <summary>
    /// A MongoDB database: its connection URI and database name.
    /// </summary>
    public class MongoConfig
    {
        public string ConnectionUri { get; set; }

        public string DatabaseName { get; set; }
    }
}
