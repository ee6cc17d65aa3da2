/*
 * Three checks run in order before the update: the command's validation, that the id names an
 * enabled role, and that no other enabled role has the new name. A failed check notifies through
 * the command bus and stops the handler.
 */
using Mirodor.Domain.Basic.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Basic.CommandHandlers
{
    /// <summary>
    /// Changes an enabled role. The name may not be taken by another enabled role.
    /// </summary>
    public sealed class ModifyRoleCommandHandler : CommandHandler<ModifyRoleCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifyRoleCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifyRoleCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_SYS_ROLE>().Where(r => r.ROLE_ID == command.Id && r.ROLE_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(ModifyRoleCommand.Id), "角色不存在", command.Id, default, cancellationToken); return; }
            // Excluding the role's own id lets a role keep its name while only its remark changes.
            if (await _database.From<T_SYS_ROLE>().Where(r => r.ROLE_NAME == command.Name && r.ROLE_ID != command.Id && r.ROLE_FLAG == true).Single() != null) { await _commandBus.Notify(nameof(ModifyRoleCommand.Name), "角色名称已存在", command.Name, default, cancellationToken); return; }

            // The update lists only name and remark; ROLE_FLAG is not among them.
            await _database.From<T_SYS_ROLE>().Where(r => r.ROLE_ID == command.Id).Update(r => new T_SYS_ROLE
            {
                ROLE_NAME = command.Name,
                ROLE_REMARK = command.Remark,
            });
        }
    }
}
