/*
 * Flat copy of a Grant.Id user's id, name, email, phone and username. It is built from a fetched
 * user model, from a create-user request together with its response, or left empty to be filled in
 * later.
 */
using Grant.Id.Api.Applications;
using Grant.Id.Api.Models;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class GrantUserModel
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Username { get; set; }

    public GrantUserModel(UserModel model)
    {
        Id = model.Id;
        Name = model.Name;
        Email = model.Email;
        Phone = model.Phone;
        Username = model.Username;
    }

    /// <summary>
    /// A Grant.Id user (or the invitation found for a username) as the user creation records it.
    /// </summary>
    public static implicit operator GrantUserModel(UserModel model) => new(model);

    /// <summary>
    /// The id is the one the service returned in the response. All other fields are taken from the
    /// request as it was sent.
    /// </summary>
    public GrantUserModel(ApplicationCreateUserRequest grantUserRequest, ApplicationCreateUserResponse grantUserResponse)
    {
        Id = grantUserResponse.Id;
        Name = grantUserRequest.Name;
        Email = grantUserRequest.Email;
        Phone = grantUserRequest.Phone;
        Username = grantUserRequest.Username;
    }

    /// <summary>
    /// Leaves every property null.
    /// </summary>
    public GrantUserModel()
    {
    }
}
