using Grant.Id.Api.Models;
using System.Collections.Generic;

namespace Grant.Id.Api.Applications
{
    public class ApplicationCreateUserRequest
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Username { get; set; }
        public List<ClaimModel> Claims { get; set; }
    }
}
