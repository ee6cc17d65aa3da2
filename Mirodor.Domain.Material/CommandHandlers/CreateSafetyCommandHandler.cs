/*
 * Creates a safety-stock setting for a material after three checks in order: the command's own
 * validation, that the material exists with GOODS_FLAG true, and that no T_GOODS_SAFETY row names
 * it yet. A failed check sends one notification through the command bus and returns before
 * anything is written. The setting row is inserted first because the value its insert returns
 * becomes the SAFETY_ID of each warehouse row.
 */
using Mirodor.Domain.Material.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Material.CommandHandlers
{
    /// <summary>
    /// Sets the safety-stock limits of an enabled material, with one row per warehouse they apply
    /// to. A material has at most one setting.
    /// </summary>
    public sealed class CreateSafetyCommandHandler : CommandHandler<CreateSafetyCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public CreateSafetyCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(CreateSafetyCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_GOODS_MAIN>().Where(g => g.GOODS_ID == command.Material && g.GOODS_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(CreateSafetyCommand.Material), "物料不存在", command.Material, default, cancellationToken); return; }
            // Matching on GOODS_ID alone keeps at most one setting per material.
            if (await _database.From<T_GOODS_SAFETY>().Where(s => s.GOODS_ID == command.Material).Single() != null) { await _commandBus.Notify(nameof(CreateSafetyCommand.Material), "物料已设置安全库存", command.Material, default, cancellationToken); return; }

            var id = (int)await _database.Insert(new T_GOODS_SAFETY
            {
                GOODS_ID = command.Material,
                LOWER_LIMIT = command.LowerLimit,
                UPPER_LIMIT = command.UpperLimit,
            });
            // A null Warehouse gives a setting with no warehouse rows, and Distinct stops
            // duplicates from making two rows; for example, [3, 3, 5] inserts rows for 3 and 5.
            foreach (var warehouse in (command.Warehouse ?? Enumerable.Empty<int>()).Distinct())
            {
                await _database.Insert(new T_GOODS_SAFETY_LIST { SAFETY_ID = id, WAREHOUSE_ID = warehouse });
            }
            Output(nameof(CreateSafetyCommand.Id), id);
        }
    }
}
