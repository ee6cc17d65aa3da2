using Mirodor.Domain.Wcs.Commands;
using Mirodor.Domain.Wcs.Repositories;

namespace Mirodor.Domain.Wcs.CommandHandlers
{
    /// <summary>
    /// Takes over a station's full flag; a station that turned empty asks the Task domain for an
    /// empty pallet to its device.
    /// </summary>
    public sealed class SyncStationCommandHandler : CommandHandler<SyncStationCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDomain _domain;
        private readonly IWcsRepository _wcsRepository;

        public SyncStationCommandHandler(ICommandBus commandBus, IDomain domain, IWcsRepository wcsRepository)
        {
            _commandBus = commandBus;
            _domain = domain;
            _wcsRepository = wcsRepository;
        }

        public override async Task Handle(SyncStationCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // Synced first: WcsService does not catch here, so a station whose request throws
                // must not stop every later poll.
                await _wcsRepository.SyncStation(command.Id, command.Isfull);
                if (!command.Isfull)
                {
                    await _domain["Task"].Item2["ApplyOut"].Invoke(command.Warehouse, command.Device, null, null, CancellationToken.None);
                }
            }
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
