/*
 * Contract for appending interface records and clearing them, each reporting a Failure.
 */
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    public interface IInterfaceService
    {
        Task<ViewModels.Failure> Append(ViewModels.InterfaceRecord interfaceRecorderial);
        Task<ViewModels.Failure> Clear(string addMonths);
    }
}
