namespace Melsano.Spa.Api
{
    public enum RootLoginResult
    {
        /// <summary>
        /// Success is 1, so a default of 0 matches neither result.
        /// </summary>
        Success = 1,
        InvalidPassword,

        // The engine's name for a refused login.
        Failed = InvalidPassword,
    }

}
