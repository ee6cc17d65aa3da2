using System.Threading.Tasks;
using Orleans;
using Mirodor.Domain.Wcs.Commands;
using Mirodor.Application.Command.ViewModels;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// WCS Grain
    /// </summary>
    interface IWcsGrain : IGrainWithGuidKey
    {
        Task<(AcceptInputCommand, Failure)> AcceptInput(AcceptInputCommand command);

        Task<Failure> SyncOutput(SyncOutputCommand command);

        Task<Failure> SyncStation(SyncStationCommand command);
    }
}
