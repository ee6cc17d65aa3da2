/*
 * Removes the T_SYS_CONNECTION row for the given connection id after validation. The token the
 * command carries plays no part in the match, and an unknown id deletes nothing without a
 * notification.
 */
using Mirodor.Domain.Message.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Message.CommandHandlers
{
    /// <summary>
    /// Unregisters a push connection.
    /// </summary>
    public sealed class DisconnectCommandHandler : CommandHandler<DisconnectCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public DisconnectCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(DisconnectCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            // Matching on CONNECTION_ID alone mirrors ConnectCommandHandler, which keeps one row
            // per id.
            await _database.From<T_SYS_CONNECTION>().Where(c => c.CONNECTION_ID == command.Id).Delete();
        }
    }
}
