using Mirodor.Domain.Wcs.Commands;
using Mirodor.Domain.Wcs.Repositories;

namespace Mirodor.Domain.Wcs.CommandHandlers
{
    public sealed class ScanOutputsCommandHandler : CommandHandler<ScanOutputsCommand>
    {
        private readonly IWcsRepository _wcsRepository;

        public ScanOutputsCommandHandler(IWcsRepository wcsRepository)
        {
            _wcsRepository = wcsRepository;
        }

        /// <summary>
        /// Reads the control orders whose state the WCS changed since the last sync.
        /// </summary>
        public override async Task Handle(ScanOutputsCommand command, CancellationToken cancellationToken)
        {
            Output(nameof(command.UnsyncedOutputs), await _wcsRepository.GetUnsyncedOutputs());
        }
    }
}
