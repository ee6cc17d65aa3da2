using System.Threading.Tasks;
using StockCommands = Mirodor.Domain.Stock.Commands;
using TaskCommands = Mirodor.Domain.Task.Commands;
using WcsCommands = Mirodor.Domain.Wcs.Commands;
namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// Each call reports problems through the returned Failure; Clear takes its argument as a
    /// string.
    /// </summary>
    public interface IInterfaceService
    {
        Task<ViewModels.Failure> Append(ViewModels.InterfaceRecord interfaceRecorderial);
        Task<ViewModels.Failure> Clear(string addMonths);
    }
}
