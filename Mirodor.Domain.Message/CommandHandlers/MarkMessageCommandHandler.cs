using Mirodor.Domain.Message.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Message.CommandHandlers
{
    /// <summary>
    /// Marks the user's copies of the messages read (Flag true) or unread, and leaves in MessageId
    /// only the messages whose mark changed. Messages the user does not have drop out.
    /// </summary>
    public sealed class MarkMessageCommandHandler : CommandHandler<MarkMessageCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public MarkMessageCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(MarkMessageCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            var ids = command.MessageId.ToArray();
            var changed = (await _database.From<T_SYS_MESSAGE_LIST>().Where(l => l.USER_ID == command.UserId && ids.Contains(l.MESSAGE_ID)).Select())
                .Where(l => (l.READ_FLAG ?? false) != command.Flag)
                .ToArray();
            var rows = changed.Select(l => l.MESSAGE_LIST_ID).ToArray();
            if (rows.Any()) await _database.From<T_SYS_MESSAGE_LIST>().Where(l => rows.Contains(l.MESSAGE_LIST_ID)).Update(l => new T_SYS_MESSAGE_LIST { READ_FLAG = command.Flag });
            Output(nameof(MarkMessageCommand.MessageId), changed.Select(l => l.MESSAGE_ID).Distinct().ToArray());
        }
    }
}
