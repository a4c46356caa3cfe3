/*
 * A user's string Id, name, email, phone, username and ClaimModel claims, without the password and
 * confirmation flags of UserInfoModel.
 */
using System.Collections.Generic;

namespace Grant.Id.Api.Models
{
    public class UserModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Username { get; set; }
        public List<ClaimModel> Claims { get; set; }
    }
}
