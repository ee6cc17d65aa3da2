/*
 * Handles a scan command by loading the pending WCS requests from the repository and placing them
 * in the command's Inputs output. The handler keeps no state of its own and reads nothing from the
 * command itself.
 */
using Mirodor.Domain.Wcs.Commands;
using Mirodor.Domain.Wcs.Repositories;

namespace Mirodor.Domain.Wcs.CommandHandlers
{
    public sealed class ScanInputsCommandHandler : CommandHandler<ScanInputsCommand>
    {
        private readonly IWcsRepository _wcsRepository;

        public ScanInputsCommandHandler(IWcsRepository wcsRepository)
        {
            _wcsRepository = wcsRepository;
        }

        /// <summary>
        /// Reads the pending requests, oldest first.
        /// </summary>
        public override async Task Handle(ScanInputsCommand command, CancellationToken cancellationToken)
        {
            Output(nameof(command.Inputs), await _wcsRepository.GetInputs());
        }
    }
}
