/*
 * Overwrites the password of an enabled user with the given replacement. Unlike a password change,
 * Credential.Verify is never called, so the current password plays no part. A failed validation,
 * or an id that is unknown or belongs to a disabled user, is sent as a bus notification and
 * nothing is written.
 */
using Mirodor.Domain.Identity.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Identity.CommandHandlers
{
    /// <summary>
    /// Sets the password of an enabled user without asking for the current one.
    /// </summary>
    public sealed class InitializePasswordCommandHandler : CommandHandler<InitializePasswordCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public InitializePasswordCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(InitializePasswordCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_SYS_USER>().Where(u => u.USER_ID == command.Id && u.USER_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(InitializePasswordCommand.Id), "用户不存在", command.Id, default, cancellationToken); return; }

            // The replacement is stored as sent, the same form Credential.Verify compares at
            // login.
            await _database.From<T_SYS_USER>().Where(u => u.USER_ID == command.Id).Update(u => new T_SYS_USER { USER_PASSWORD = command.Replacement });
        }
    }
}
