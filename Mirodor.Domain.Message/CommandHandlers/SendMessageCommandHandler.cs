/*
 * Inserts the message row stamped with the current local time, then one list row per distinct
 * target user with READ_FLAG false, and outputs the new message id. The list rows are what each
 * user's delete and mark commands act on.
 */
using Mirodor.Domain.Message.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Message.CommandHandlers
{
    /// <summary>
    /// Stores a message and gives each target user an unread copy of it.
    /// </summary>
    public sealed class SendMessageCommandHandler : CommandHandler<SendMessageCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public SendMessageCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(SendMessageCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            // The value Insert returns is cast to int and used as MESSAGE_ID for every list row.
            var id = (int)await _database.Insert(new T_SYS_MESSAGE
            {
                MESSAGE_SUBJECT = command.Subject,
                MESSAGE_CONTENT = command.Content,
                MESSAGE_SOURCE = command.Source,
                MESSAGE_FLAG = command.Flag,
                MESSAGE_TIME = DateTime.Now,
            });
            // Distinct means targets [5, 5, 6] produce rows for users 5 and 6 only, one copy per
            // user.
            foreach (var user in command.Targets.Distinct())
            {
                await _database.Insert(new T_SYS_MESSAGE_LIST { MESSAGE_ID = id, USER_ID = user, READ_FLAG = false });
            }
            Output(nameof(SendMessageCommand.Id), id);
        }
    }
}
