using AutoMapper;
using Mirodor.Domain.Wcs.Commands;
using Mirodor.Domain.Wcs.Models;

namespace Mirodor.Domain.Wcs;

/// <summary>
/// The maps WcsService uses to turn the scanned items into commands.
/// </summary>
public class AutoMapper : Profile
{
    public AutoMapper()
    {
        CreateMap<InputModel, AcceptInputCommand>();
        CreateMap<InputModel, LogInputCommand>();
        CreateMap<OutputModel, SyncOutputCommand>();
        CreateMap<StationModel, SyncStationCommand>();
    }
}
