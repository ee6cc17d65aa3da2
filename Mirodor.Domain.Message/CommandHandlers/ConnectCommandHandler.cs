/*
 * Records a push connection. After validation it deletes any row with the same connection id and
 * inserts a fresh one with the token and the current local time.
 */
using Mirodor.Domain.Message.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Message.CommandHandlers
{
    /// <summary>
    /// Registers a push connection with the token it came with; a connection id registered before
    /// is registered anew.
    /// </summary>
    public sealed class ConnectCommandHandler : CommandHandler<ConnectCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ConnectCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ConnectCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            // Deleting first keeps one row per connection id, so reconnecting with an id already
            // present replaces its token and time instead of adding a second row.
            await _database.From<T_SYS_CONNECTION>().Where(c => c.CONNECTION_ID == command.Id).Delete();
            await _database.Insert(new T_SYS_CONNECTION
            {
                CONNECTION_ID = command.Id,
                CONNECTION_TOKEN = command.Token,
                CONNECT_TIME = DateTime.Now,
            });
        }
    }
}
