/*
 * Rewrites a safety-stock setting and its warehouse list. Four checks run in order before any
 * write: command validation, that the setting exists, that the target material is enabled, and
 * that no other setting already names that material. The setting row is updated, then all its
 * warehouse rows are deleted and the distinct given warehouses are inserted again.
 */
using Mirodor.Domain.Material.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Material.CommandHandlers
{
    /// <summary>
    /// Changes a safety-stock setting; its warehouses are replaced by the given ones.
    /// </summary>
    public sealed class ModifySafetyCommandHandler : CommandHandler<ModifySafetyCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifySafetyCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifySafetyCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_GOODS_SAFETY>().Where(s => s.SAFETY_ID == command.Id).Single() == null) { await _commandBus.Notify(nameof(ModifySafetyCommand.Id), "安全库存不存在", command.Id, default, cancellationToken); return; }
            if (await _database.From<T_GOODS_MAIN>().Where(g => g.GOODS_ID == command.Material && g.GOODS_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(ModifySafetyCommand.Material), "物料不存在", command.Material, default, cancellationToken); return; }
            // Excluding the setting's own id lets it keep its material while still holding one
            // setting per material, as on create.
            if (await _database.From<T_GOODS_SAFETY>().Where(s => s.GOODS_ID == command.Material && s.SAFETY_ID != command.Id).Single() != null) { await _commandBus.Notify(nameof(ModifySafetyCommand.Material), "物料已设置安全库存", command.Material, default, cancellationToken); return; }

            await _database.From<T_GOODS_SAFETY>().Where(s => s.SAFETY_ID == command.Id).Update(s => new T_GOODS_SAFETY
            {
                GOODS_ID = command.Material,
                LOWER_LIMIT = command.LowerLimit,
                UPPER_LIMIT = command.UpperLimit,
            });
            // The warehouse list is replaced rather than merged. For old rows [1, 2] and Warehouse
            // [2, 3], both old rows go and rows for 2 and 3 are inserted; a null Warehouse leaves
            // none.
            await _database.From<T_GOODS_SAFETY_LIST>().Where(s => s.SAFETY_ID == command.Id).Delete();
            foreach (var warehouse in (command.Warehouse ?? Enumerable.Empty<int>()).Distinct())
            {
                await _database.Insert(new T_GOODS_SAFETY_LIST { SAFETY_ID = command.Id, WAREHOUSE_ID = warehouse });
            }
        }
    }
}
