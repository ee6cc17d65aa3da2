/*
 * Contract for the three WCS polling passes over inputs, outputs and stations.
 */
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    public interface IWcsService
    {
        Task AccessInputs();
        Task AccessOutputs();
        Task AccessStation();
    }
}
