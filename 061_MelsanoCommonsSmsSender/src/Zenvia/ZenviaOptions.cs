namespace Melsano.Commons.SmsSender.Zenvia
{
    /// <summary>
    /// An empty Endpoint makes the provider use its default address.
    /// </summary>
    public class ZenviaOptions
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public string Endpoint { get; set; }
    }
}
