namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Structured subject with an optional TypeStrategy, which is left out when null.
    /// </summary>
    public class NameSpec2 : NameModel
    {
        public NameTypeStrategies? TypeStrategy { get; set; }
    }
}
