using Mirodor.Domain.Wcs.Commands;
using Mirodor.Domain.Wcs.Repositories;

namespace Mirodor.Domain.Wcs.CommandHandlers
{
    public sealed class LogInputCommandHandler : CommandHandler<LogInputCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IWcsRepository _wcsRepository;

        public LogInputCommandHandler(ICommandBus commandBus, IWcsRepository wcsRepository)
        {
            _commandBus = commandBus;
            _wcsRepository = wcsRepository;
        }

        /// <summary>
        /// Closes the request: handled with its Para02, or refused with its error text. Either way
        /// it is no longer pending.
        /// </summary>
        public override async Task Handle(LogInputCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                await _wcsRepository.LogInput(command.Id, command.ErrorMessage, command.Para02);
            }
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
