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
        // user; client-credentials clients get their own. A code-flow token is a user's, with the
        // certificate it approved (certified: it may sign); a client-credentials token's subject is
        // its client (uncertified: it may maintain its registration).
        Person = User,

        ApiClient = 3,

        Certified = User,

        Uncertified = ApiClient,

        // The signer site's manager agent: only it may override the tag/folder requirements of a
        // new document.
        Manager = 6,
    }
}
