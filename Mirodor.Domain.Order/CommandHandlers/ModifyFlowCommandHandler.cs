/*
 * Validates the command, checks that the flow exists and is enabled, renames it, and then rewrites
 * its nodes and paths through FlowStore.Save, which updates, adds or removes nodes against those
 * stored for this flow.
 */
using Mirodor.Domain.Order.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// Changes an enabled workflow, its nodes and its paths. Nodes keep their ids, so the orders
    /// standing at them stay where they are.
    /// </summary>
    public sealed class ModifyFlowCommandHandler : CommandHandler<ModifyFlowCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifyFlowCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifyFlowCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            if (await _database.From<T_PLAN_FLOW>().Where(f => f.FLOW_ID == command.Id && f.FLOW_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(ModifyFlowCommand.Id), "流程不存在", command.Id, default, cancellationToken); return; }

            await _database.From<T_PLAN_FLOW>().Where(f => f.FLOW_ID == command.Id).Update(f => new T_PLAN_FLOW { FLOW_NAME = command.Name });
            // Example: with stored nodes 4 and 5, and sent nodes 4 and -1 plus a path from -1 to
            // 4, node 4 is updated, -1 is inserted under a new id such as 16, node 5 is deleted,
            // and the path is stored from 16 to 4.
            await FlowStore.Save(_database, command.Id, command.Nodes, command.Paths);
        }
    }
}
