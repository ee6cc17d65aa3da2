/*
 * Runs the same gates as item creation, plus one more: the entry being changed must exist. The
 * dictionary is resolved again through ItemStore, so an entry can move to another dictionary, or
 * to a new one made from ItemCode and ItemName. The row is updated in place only after every check
 * passes.
 */
using Mirodor.Domain.Basic.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Basic.CommandHandlers
{
    /// <summary>
    /// Changes a dictionary item. The code may not be taken by another item of its dictionary.
    /// </summary>
    public sealed class ModifyItemCommandHandler : CommandHandler<ModifyItemCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifyItemCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifyItemCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            // This check runs before ItemStore, so an unknown ItemListId never leads to a new
            // dictionary being inserted.
            if (await _database.From<T_SYS_ITEM_LIST>().Where(l => l.ITEM_LIST_ID == command.ItemListId).Single() == null) { await _commandBus.Notify(nameof(ModifyItemCommand.ItemListId), "字典项不存在", command.ItemListId, default, cancellationToken); return; }
            var item = await ItemStore.Dictionary(_database, command.ItemId, command.ItemCode, command.ItemName);
            if (item == null) { await _commandBus.Notify(nameof(ModifyItemCommand.ItemId), "字典不存在", command.ItemId, default, cancellationToken); return; }
            // The row itself is excluded, so saving an entry with its own unchanged code passes.
            // Another entry of the target dictionary that already has that code is refused.
            if (await _database.From<T_SYS_ITEM_LIST>().Where(l => l.ITEM_ID == item && l.ITEM_LIST_CODE == command.Code && l.ITEM_LIST_ID != command.ItemListId).Single() != null) { await _commandBus.Notify(nameof(ModifyItemCommand.Code), "字典项编码已存在", command.Code, default, cancellationToken); return; }

            await _database.From<T_SYS_ITEM_LIST>().Where(l => l.ITEM_LIST_ID == command.ItemListId).Update(l => new T_SYS_ITEM_LIST
            {
                ITEM_ID = item,
                ITEM_LIST_CODE = command.Code,
                ITEM_LIST_NAME = command.Name,
                ITEM_LIST_REMARK = command.Remark,
            });
        }
    }
}
