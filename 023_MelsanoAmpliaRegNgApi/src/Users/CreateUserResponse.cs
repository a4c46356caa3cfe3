/*
 * Returns only the Guid of the created user.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Users
{
    public class CreateUserResponse
    {
        public Guid Id { get; set; }
    }
}
