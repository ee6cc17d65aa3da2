/*
 * Deletes an order for good: after validation and an existence check, it may refuse on in-progress
 * lines, then removes the lines and the order row; each refusal is reported through the command
 * bus.
 */
using Mirodor.Domain.Order.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// Removes an order and its lines. Unless State (force) is set, an order with a line still in
    /// progress (作业中数量 above 0) is kept.
    /// </summary>
    public sealed class DeleteOrderCommandHandler : CommandHandler<DeleteOrderCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public DeleteOrderCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(DeleteOrderCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_PLAN_MAIN>().Where(p => p.PLAN_ID == command.Id).Single() == null) { await _commandBus.Notify(nameof(DeleteOrderCommand.Id), "任务不存在", command.Id, default, cancellationToken); return; }
            // Example: with State false, a line with PLAN_LIST_EXECUTING 3 stops the delete; with
            // State true this check is skipped and the order goes together with its lines.
            if (!command.State && await _database.From<T_PLAN_LIST>().Where(l => l.PLAN_ID == command.Id && l.PLAN_LIST_EXECUTING > 0).Single() != null) { await _commandBus.Notify(nameof(DeleteOrderCommand.Id), "任务有作业中的明细", command.Id, default, cancellationToken); return; }

            // Lines are removed before the order row they belong to.
            await _database.From<T_PLAN_LIST>().Where(l => l.PLAN_ID == command.Id).Delete();
            await _database.From<T_PLAN_MAIN>().Where(p => p.PLAN_ID == command.Id).Delete();
        }
    }
}
