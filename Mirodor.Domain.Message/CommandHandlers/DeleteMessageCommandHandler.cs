/*
 * Removes one user's T_SYS_MESSAGE_LIST rows for the given messages and reports which message ids
 * were actually removed. The T_SYS_MESSAGE rows and other users' list rows are untouched.
 */
using Mirodor.Domain.Message.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Message.CommandHandlers
{
    /// <summary>
    /// Deletes the user's copies of the messages and leaves in MessageId only those the user had.
    /// The message itself stays for its other users.
    /// </summary>
    public sealed class DeleteMessageCommandHandler : CommandHandler<DeleteMessageCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public DeleteMessageCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(DeleteMessageCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            var ids = command.MessageId.ToArray();
            // Distinct keeps a message id once even if the user holds several list rows for it, so
            // the output lists each removed message a single time.
            var deleted = (await _database.From<T_SYS_MESSAGE_LIST>().Where(l => l.USER_ID == command.UserId && ids.Contains(l.MESSAGE_ID)).Select())
                .Select(l => l.MESSAGE_ID)
                .Distinct()
                .ToArray();
            // The delete repeats the USER_ID filter so other users' rows for the same messages
            // stay.
            if (deleted.Any()) await _database.From<T_SYS_MESSAGE_LIST>().Where(l => l.USER_ID == command.UserId && deleted.Contains(l.MESSAGE_ID)).Delete();
            Output(nameof(DeleteMessageCommand.MessageId), deleted);
        }
    }
}
