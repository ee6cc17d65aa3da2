/*
 * Confirms the user is enabled and that the account is free among the other enabled users, then
 * writes the new name and account. Roles are handled after that write: a null Role leaves them as
 * they are, and any other value replaces the whole set.
 */
using Mirodor.Domain.Basic.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Basic.CommandHandlers
{
    /// <summary>
    /// Changes the name and account of an enabled user, and replaces its roles when they are given.
    /// The account may not be taken by another enabled user.
    /// </summary>
    public sealed class ModifyUserCommandHandler : CommandHandler<ModifyUserCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifyUserCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifyUserCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_SYS_USER>().Where(u => u.USER_ID == command.Id && u.USER_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(ModifyUserCommand.Id), "用户不存在", command.Id, default, cancellationToken); return; }
            if (await _database.From<T_SYS_USER>().Where(u => u.USER_ACCOUNT == command.Account && u.USER_ID != command.Id && u.USER_FLAG == true).Single() != null) { await _commandBus.Notify(nameof(ModifyUserCommand.Account), "账号已存在", command.Account, default, cancellationToken); return; }

            // Only name and account are listed in this update; password and avatar are not part of
            // it.
            await _database.From<T_SYS_USER>().Where(u => u.USER_ID == command.Id).Update(u => new T_SYS_USER
            {
                USER_NAME = command.Name,
                USER_ACCOUNT = command.Account,
            });
            if (command.Role == null) return;
            // Deleting first is what makes this a replacement. With Role = [3], a user holding
            // roles 1 and 2 ends with only role 3, and an empty Role leaves the user with no
            // roles.
            await _database.From<T_SYS_USER_ROLE>().Where(r => r.USER_ID == command.Id).Delete();
            // Distinct keeps one row per role, so [3, 3] inserts a single row.
            foreach (var role in command.Role.Distinct())
            {
                await _database.Insert(new T_SYS_USER_ROLE { USER_ID = command.Id, ROLE_ID = role });
            }
        }
    }
}
