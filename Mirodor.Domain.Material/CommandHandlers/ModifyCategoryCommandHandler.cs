/*
 * Updates a category's parent, code and name after checking, in order, the command's validation,
 * that the id names a category with CLASS_FLAG true, and that no other enabled category already
 * uses the new code. Each failed check notifies against the field concerned and stops without
 * writing.
 */
using Mirodor.Domain.Material.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Material.CommandHandlers
{
    /// <summary>
    /// Changes an enabled category. The code may not be taken by another enabled category.
    /// </summary>
    public sealed class ModifyCategoryCommandHandler : CommandHandler<ModifyCategoryCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifyCategoryCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifyCategoryCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_GOODS_CLASS>().Where(c => c.CLASS_ID == command.Id && c.CLASS_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(ModifyCategoryCommand.Id), "品类不存在", command.Id, default, cancellationToken); return; }
            // Excluding the category's own id lets it keep its current code, and disabled
            // categories are ignored, so a code freed by a delete can be reused.
            if (await _database.From<T_GOODS_CLASS>().Where(c => c.CLASS_CODE == command.Code && c.CLASS_ID != command.Id && c.CLASS_FLAG == true).Single() != null) { await _commandBus.Notify(nameof(ModifyCategoryCommand.Code), "品类编码已存在", command.Code, default, cancellationToken); return; }

            // CLASS_FLAG is not part of this update, so the category stays enabled.
            await _database.From<T_GOODS_CLASS>().Where(c => c.CLASS_ID == command.Id).Update(c => new T_GOODS_CLASS
            {
                CLASS_PARENT_ID = command.Parent,
                CLASS_CODE = command.Code,
                CLASS_NAME = command.Name,
            });
        }
    }
}
