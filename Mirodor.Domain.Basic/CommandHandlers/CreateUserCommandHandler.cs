/*
 * Checks the command and refuses an account held by an enabled user. It then inserts the user row,
 * adds one user-role row per distinct role id, and outputs the user's id. The user row goes first
 * because its returned id is the USER_ID of every role row.
 */
using Mirodor.Domain.Basic.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Basic.CommandHandlers
{
    /// <summary>
    /// Adds an enabled user with its roles. An account already used by an enabled user is refused.
    /// </summary>
    public sealed class CreateUserCommandHandler : CommandHandler<CreateUserCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public CreateUserCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(CreateUserCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_SYS_USER>().Where(u => u.USER_ACCOUNT == command.Account && u.USER_FLAG == true).Single() != null) { await _commandBus.Notify(nameof(CreateUserCommand.Account), "账号已存在", command.Account, default, cancellationToken); return; }

            // USER_PASSWORD takes the password exactly as sent, which is the form
            // Credential.Verify compares against at login.
            var id = (int)await _database.Insert(new T_SYS_USER
            {
                USER_NAME = command.Name,
                USER_ACCOUNT = command.Account,
                USER_PASSWORD = command.Password,
                USER_AVATAR = command.Avatar,
                USER_FLAG = true,
            });
            // A null Role adds no roles. Duplicates collapse, so Role = [2, 2, 5] adds two rows,
            // one for role 2 and one for role 5.
            foreach (var role in (command.Role ?? Enumerable.Empty<int>()).Distinct())
            {
                await _database.Insert(new T_SYS_USER_ROLE { USER_ID = id, ROLE_ID = role });
            }
            Output(nameof(CreateUserCommand.Id), id);
        }
    }
}
