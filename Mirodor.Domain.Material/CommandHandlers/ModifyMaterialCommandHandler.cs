/*
 * Updates a material's category, group, code and name after checking, in order, the command's
 * validation, that the id names a material with GOODS_FLAG true, and that no other enabled
 * material already uses the new code. Each failed check sends one notification naming the field
 * and returns before the update.
 */
using Mirodor.Domain.Material.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Material.CommandHandlers
{
    /// <summary>
    /// Changes an enabled material. The code may not be taken by another enabled material.
    /// </summary>
    public sealed class ModifyMaterialCommandHandler : CommandHandler<ModifyMaterialCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifyMaterialCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifyMaterialCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_GOODS_MAIN>().Where(g => g.GOODS_ID == command.Id && g.GOODS_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(ModifyMaterialCommand.Id), "物料不存在", command.Id, default, cancellationToken); return; }
            // Leaving out the material's own id lets it keep its code, and only enabled materials
            // count, so a deleted material's code can be taken again.
            if (await _database.From<T_GOODS_MAIN>().Where(g => g.GOODS_CODE == command.Code && g.GOODS_ID != command.Id && g.GOODS_FLAG == true).Single() != null) { await _commandBus.Notify(nameof(ModifyMaterialCommand.Code), "物料编码已存在", command.Code, default, cancellationToken); return; }

            // Category and Group are copied as given, so a null Category writes null into
            // CLASS_ID.
            await _database.From<T_GOODS_MAIN>().Where(g => g.GOODS_ID == command.Id).Update(g => new T_GOODS_MAIN
            {
                CLASS_ID = command.Category,
                TYPE_ID = command.Group,
                GOODS_CODE = command.Code,
                GOODS_NAME = command.Name,
            });
        }
    }
}
