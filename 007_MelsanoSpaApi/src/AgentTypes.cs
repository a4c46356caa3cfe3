namespace Melsano.Spa.Api
{
    /// <summary>
    /// Application takes 2 implicitly, so inserting a member before it changes its value.
    /// </summary>
    public enum AgentTypes
    {
        User = 1,

        Application,

        // Agent types of the OAuth tokens a site issues (the agent_type claim): a person is a
        // user; client-credentials clients and the certified/uncertified flows get their own.
        Person = User,

        ApiClient = 3,

        Certified = 4,

        Uncertified = 5,

        // The signer site's manager agent: only it may override the tag/folder requirements of a
        // new document.
        Manager = 6,
    }
}
