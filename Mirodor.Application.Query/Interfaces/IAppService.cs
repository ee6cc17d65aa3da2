/*
 * Contract for looking up a Blacklist view model by an address string.
 */
using Mirodor.Application.Query.ViewModels;
using System;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface IAppService
    {
        Task<Blacklist> GetBlacklist(String address);
    }
}
