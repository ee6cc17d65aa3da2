/*
 * Adds one entry to a dictionary after three gates: the command's own validation, resolving the
 * dictionary through ItemStore, and a code check within that dictionary. Each refusal goes out
 * through the command bus as a notification and stops the handler, so nothing after it is written.
 * The new row's id comes back through the command's ItemListId output.
 */
using Mirodor.Domain.Basic.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Basic.CommandHandlers
{
    /// <summary>
    /// Adds an item to a dictionary. A code already used in that dictionary is refused.
    /// </summary>
    public sealed class CreateItemCommandHandler : CommandHandler<CreateItemCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public CreateItemCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(CreateItemCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            // With ItemId 0 and an ItemCode no dictionary has, ItemStore inserts a new dictionary
            // here, before the code check below runs.
            var item = await ItemStore.Dictionary(_database, command.ItemId, command.ItemCode, command.ItemName);
            if (item == null) { await _commandBus.Notify(nameof(CreateItemCommand.ItemId), "字典不存在", command.ItemId, default, cancellationToken); return; }
            // Codes are unique only per dictionary, so the same code under another ITEM_ID passes.
            if (await _database.From<T_SYS_ITEM_LIST>().Where(l => l.ITEM_ID == item && l.ITEM_LIST_CODE == command.Code).Single() != null) { await _commandBus.Notify(nameof(CreateItemCommand.Code), "字典项编码已存在", command.Code, default, cancellationToken); return; }

            var id = await _database.Insert(new T_SYS_ITEM_LIST
            {
                ITEM_ID = item,
                ITEM_LIST_CODE = command.Code,
                ITEM_LIST_NAME = command.Name,
                ITEM_LIST_REMARK = command.Remark,
            });
            Output(nameof(CreateItemCommand.ItemListId), id);
        }
    }
}
