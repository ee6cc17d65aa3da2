/*
 * Input for the login, avatar, create-user and modify-user commands. Role holds a list of int role
 * references.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mirodor.Application.Command.ViewModels
{
    public sealed class User
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Account { get; set; }

        /// <summary>
        /// The attribute makes the Password converter read this member, so in JSON it is a plain
        /// string stored in Current.
        /// </summary>
        [JsonConverter(typeof(Password))]
        public Password Password { get; set; }

        /// <summary>
        /// Read and written as a plain base64 string through Avatar's converter.
        /// </summary>
        [JsonConverter(typeof(Avatar))]
        public Avatar Avatar { get; set; }

        public IEnumerable<int> Role { get; set; }
    }
}
