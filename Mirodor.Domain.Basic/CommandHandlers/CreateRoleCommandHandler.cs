/*
 * Validates the command, refuses a name already held by an enabled role, then inserts the role
 * with ROLE_FLAG set and returns its id through the command's Id output. Each refusal is sent as a
 * bus notification and ends the handler before any write.
 */
using Mirodor.Domain.Basic.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Basic.CommandHandlers
{
    /// <summary>
    /// Adds an enabled role. A name already used by an enabled role is refused.
    /// </summary>
    public sealed class CreateRoleCommandHandler : CommandHandler<CreateRoleCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public CreateRoleCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(CreateRoleCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            // Only enabled roles count here, so a disabled role with the same name does not block
            // a new one.
            if (await _database.From<T_SYS_ROLE>().Where(r => r.ROLE_NAME == command.Name && r.ROLE_FLAG == true).Single() != null) { await _commandBus.Notify(nameof(CreateRoleCommand.Name), "角色名称已存在", command.Name, default, cancellationToken); return; }

            var id = await _database.Insert(new T_SYS_ROLE
            {
                ROLE_NAME = command.Name,
                ROLE_REMARK = command.Remark,
                ROLE_FLAG = true,
            });
            Output(nameof(CreateRoleCommand.Id), id);
        }
    }
}
