using System.Threading.Tasks;
using BasicCommands = Mirodor.Domain.Basic.Commands;
using OrderCommands = Mirodor.Domain.Order.Commands;
using MaterialCommands = Mirodor.Domain.Material.Commands;
using IdentityCommands = Mirodor.Domain.Identity.Commands;
using AppCommands = Mirodor.Domain.App.Commands;
using MessageCommands = Mirodor.Domain.Message.Commands;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// Both calls take no input and return no result, so failures can only surface as exceptions.
    /// </summary>
    public interface IAppService
    {
        Task InitParam();
        Task InitBlacklist();
    }
}
