using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Api.Users
{
    /// <summary>
    /// Minimal user view for display.
    /// </summary>
    public class UserDisplayModel
    {
        /// <summary>
        /// The user's ID.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The user name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The user identifier (e.g. CPF for brazilian users).
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Optional, because it is required only under some flavours.
        /// </summary>
        public DateTime? BirthDate { get; set; }
    }
}
