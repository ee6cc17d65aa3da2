/*
 * Runs the same checks as order creation in the same order, plus a check that the order exists,
 * then overwrites each listed column of the order row and replaces all its lines through
 * OrderStore.Lines. A failed check is reported through the command bus and ends the call before
 * anything is written.
 */
using Mirodor.Domain.Order.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// Changes an order and replaces its lines. The order number may not be taken by another order;
    /// the creation time stays unless one is given.
    /// </summary>
    public sealed class ModifyOrderCommandHandler : CommandHandler<ModifyOrderCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifyOrderCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifyOrderCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            // The row is kept so that its stored creation time can be reused below.
            var order = await _database.From<T_PLAN_MAIN>().Where(p => p.PLAN_ID == command.Id).Single();
            if (order == null) { await _commandBus.Notify(nameof(ModifyOrderCommand.Id), "任务不存在", command.Id, default, cancellationToken); return; }
            if (await _database.From<T_PLAN_TYPE>().Where(t => t.TYPE_ID == command.Type && t.TYPE_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(ModifyOrderCommand.Type), "类型不存在", command.Type, default, cancellationToken); return; }
            if (await _database.From<T_PLAN_FLOW>().Where(f => f.FLOW_ID == command.Flow && f.FLOW_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(ModifyOrderCommand.Flow), "流程不存在", command.Flow, default, cancellationToken); return; }
            // Node 0 moves the order to the flow's lowest-id node, so an unset Node resets the
            // order's position even when the flow is unchanged.
            var node = await OrderStore.Node(_database, command.Flow, command.Node);
            if (node == null) { await _commandBus.Notify(nameof(ModifyOrderCommand.Node), "节点不属于流程", command.Node, default, cancellationToken); return; }
            // The order's own id is excluded, so keeping its current number passes; only another
            // order holding that number is refused.
            if (await _database.From<T_PLAN_MAIN>().Where(p => p.PLAN_CODE == command.No && p.PLAN_ID != command.Id).Single() != null) { await _commandBus.Notify(nameof(ModifyOrderCommand.No), "单号已存在", command.No, default, cancellationToken); return; }

            // Example: a null CreateTime keeps the stored time, and a given time replaces it.
            var createTime = command.CreateTime ?? order.PLAN_CREATE_TIME;
            await _database.From<T_PLAN_MAIN>().Where(p => p.PLAN_ID == command.Id).Update(p => new T_PLAN_MAIN
            {
                PLAN_CODE = command.No,
                PLAN_TYPE = command.Type,
                PLAN_FLOW = command.Flow,
                PLAN_NODE = node.Value,
                PLAN_STATUS = command.State,
                PLAN_CREATER = command.Creater,
                PLAN_CREATE_TIME = createTime,
            });
            // All old lines are deleted and the sent ones inserted, so a null Lines leaves the
            // order with none.
            await OrderStore.Lines(_database, command.Id, command.Lines);
        }
    }
}
