namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Authentication methods supported when connection with server is established
    /// </summary>
    public enum AuthenticationMethods
    {
        /// <summary>
        /// None is 0, so an unset value means no authentication.
        /// </summary>
        None = 0,
        Basic = 1,
        BearerToken = 2,
        Mutual = 3
    }
}
