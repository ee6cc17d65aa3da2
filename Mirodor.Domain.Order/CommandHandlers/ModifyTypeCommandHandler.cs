/*
 * Validates the command, checks that the type exists and is enabled, and checks its code against
 * the other enabled types. It then updates the code, name, No and Menu; the flag is not part of
 * the update, so the type stays enabled. A failed check is reported through the command bus and
 * stops the call.
 */
using Mirodor.Domain.Order.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Newtonsoft.Json;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// Changes an enabled order type. The code may not be taken by another enabled type.
    /// </summary>
    public sealed class ModifyTypeCommandHandler : CommandHandler<ModifyTypeCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifyTypeCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifyTypeCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_PLAN_TYPE>().Where(t => t.TYPE_ID == command.Id && t.TYPE_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(ModifyTypeCommand.Id), "类型不存在", command.Id, default, cancellationToken); return; }
            // Excluding its own id lets a type keep its code; disabled types are ignored, so their
            // codes may be taken.
            if (await _database.From<T_PLAN_TYPE>().Where(t => t.TYPE_CODE == command.Code && t.TYPE_ID != command.Id && t.TYPE_FLAG == true).Single() != null) { await _commandBus.Notify(nameof(ModifyTypeCommand.Code), "类型编码已存在", command.Code, default, cancellationToken); return; }

            // A null No or Menu clears the stored column instead of keeping the old value.
            var no = command.No == null ? null : JsonConvert.SerializeObject(command.No);
            var menu = command.Menu == null ? null : JsonConvert.SerializeObject(command.Menu);
            // The JSON strings are built before the update, and the update expression only assigns
            // them.
            await _database.From<T_PLAN_TYPE>().Where(t => t.TYPE_ID == command.Id).Update(t => new T_PLAN_TYPE
            {
                TYPE_CODE = command.Code,
                TYPE_NAME = command.Name,
                TYPE_NO = no,
                TYPE_MENU = menu,
            });
        }
    }
}
