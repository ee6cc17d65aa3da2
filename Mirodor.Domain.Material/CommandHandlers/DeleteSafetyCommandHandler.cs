/*
 * Deletes safety-stock settings by id. It first reads which of the given ids exist, then removes
 * their warehouse rows and the settings themselves, and outputs only the existing ids. For Id [4,
 * 9] where only 4 exists, both deletes target 4 and Id becomes [4].
 */
using Mirodor.Domain.Material.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Material.CommandHandlers
{
    /// <summary>
    /// Removes the safety-stock settings among the ids, with their warehouses, and leaves in Id only
    /// those that existed. Unknown ids drop out without a notification.
    /// </summary>
    public sealed class DeleteSafetyCommandHandler : CommandHandler<DeleteSafetyCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public DeleteSafetyCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(DeleteSafetyCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            var ids = command.Id.ToArray();
            var deleted = (await _database.From<T_GOODS_SAFETY>().Where(s => ids.Contains(s.SAFETY_ID)).Select()).Select(s => s.SAFETY_ID).ToArray();
            // Skipping when nothing matched avoids running two deletes with an empty id list.
            if (deleted.Any())
            {
                // Warehouse rows go first because they hang off SAFETY_ID, so no row is left
                // pointing at a removed setting.
                await _database.From<T_GOODS_SAFETY_LIST>().Where(s => deleted.Contains(s.SAFETY_ID)).Delete();
                await _database.From<T_GOODS_SAFETY>().Where(s => deleted.Contains(s.SAFETY_ID)).Delete();
            }
            Output(nameof(DeleteSafetyCommand.Id), deleted);
        }
    }
}
