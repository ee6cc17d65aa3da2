/*
 * Contract for startup routines that load parameters and the blacklist.
 */
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    public interface IAppService
    {
        Task InitParam();
        Task InitBlacklist();
    }
}
