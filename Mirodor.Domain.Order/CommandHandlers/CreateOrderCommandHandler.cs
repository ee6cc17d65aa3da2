/*
 * Creates an order after a chain of checks, each reported through the command bus against the
 * field at fault, with the first failure ending the call: valid input, an enabled type, an enabled
 * flow, a node of that flow, and an unused order number. It then inserts the order row, writes its
 * lines through OrderStore.Lines and returns the new id as the Id output.
 */
using Mirodor.Domain.Order.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// Adds an order with its lines, of an enabled type, standing at a node of an enabled flow. An
    /// order number already used is refused.
    /// </summary>
    public sealed class CreateOrderCommandHandler : CommandHandler<CreateOrderCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public CreateOrderCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(CreateOrderCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_PLAN_TYPE>().Where(t => t.TYPE_ID == command.Type && t.TYPE_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(CreateOrderCommand.Type), "类型不存在", command.Type, default, cancellationToken); return; }
            if (await _database.From<T_PLAN_FLOW>().Where(f => f.FLOW_ID == command.Flow && f.FLOW_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(CreateOrderCommand.Flow), "流程不存在", command.Flow, default, cancellationToken); return; }
            // OrderStore.Node resolves the node: for a flow with nodes 7, 9 and 12, Node 0 gives 7
            // (the lowest id), Node 9 gives 9, and Node 5 gives null, which is refused below.
            var node = await OrderStore.Node(_database, command.Flow, command.Node);
            if (node == null) { await _commandBus.Notify(nameof(CreateOrderCommand.Node), "节点不属于流程", command.Node, default, cancellationToken); return; }
            // The number check has no flag filter, so it covers every stored order.
            if (await _database.From<T_PLAN_MAIN>().Where(p => p.PLAN_CODE == command.No).Single() != null) { await _commandBus.Notify(nameof(CreateOrderCommand.No), "单号已存在", command.No, default, cancellationToken); return; }

            var id = (int)await _database.Insert(new T_PLAN_MAIN
            {
                PLAN_CODE = command.No,
                PLAN_TYPE = command.Type,
                PLAN_FLOW = command.Flow,
                PLAN_NODE = node.Value,
                PLAN_STATUS = command.State,
                PLAN_CREATER = command.Creater,
                PLAN_CREATE_TIME = command.CreateTime ?? DateTime.Now,
            });
            // Lines are written after the insert because they are keyed by the new order id; a
            // null Lines leaves the order with none.
            await OrderStore.Lines(_database, id, command.Lines);
            Output(nameof(CreateOrderCommand.Id), id);
        }
    }
}
