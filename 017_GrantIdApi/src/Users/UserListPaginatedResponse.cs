/*
 * One page of users as UserModel entries, with a separate integer Count.
 */
using Grant.Id.Api.Models;
using System.Collections.Generic;

namespace Grant.Id.Api.Users
{
    public class UserListPaginatedResponse
    {
        public int Count { get; set; }
        public List<UserModel> Users { get; set; }
    }
}
