namespace Grant.Id.Client
{
    /// <summary>
    /// Application (client) credentials.
    /// </summary>
    public class ApplicationCredentials
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }
    }
}
