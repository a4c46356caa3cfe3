namespace Melsano.Spa.Api
{
    /// <summary>
    /// Application takes 2 implicitly, so inserting a member before it changes its value.
    /// </summary>
    public enum AgentTypes
    {
        User = 1,

        Application,
    }
}
