/*
 * Contract for reading a User and a sequence of Menu, each looked up by integer id.
 */
using Mirodor.Application.Query.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface IIdentityService
    {
        Task<User> GetUser(int id);

        Task<IEnumerable<Menu>> GetMenu(int id);
    }
}
