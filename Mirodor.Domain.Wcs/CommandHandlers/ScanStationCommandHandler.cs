using Mirodor.Domain.Wcs.Commands;
using Mirodor.Domain.Wcs.Repositories;

namespace Mirodor.Domain.Wcs.CommandHandlers
{
    public sealed class ScanStationCommandHandler : CommandHandler<ScanStationCommand>
    {
        private readonly IWcsRepository _wcsRepository;

        public ScanStationCommandHandler(IWcsRepository wcsRepository)
        {
            _wcsRepository = wcsRepository;
        }

        /// <summary>
        /// Reads the stations whose full flag changed since the last sync (or was never synced).
        /// </summary>
        public override async Task Handle(ScanStationCommand command, CancellationToken cancellationToken)
        {
            Output(nameof(command.UnsyncedStationModels), await _wcsRepository.GetUnsyncedStations());
        }
    }
}
