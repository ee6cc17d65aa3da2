/*
 * Carries one user's id, name, account and avatar, with Role holding a sequence of integer role
 * values.
 */
using System.Collections.Generic;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class User
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Account { get; set; }

        public string Avatar { get; set; }

        public IEnumerable<int> Role { get; set; }
    }
}
