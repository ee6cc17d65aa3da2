/*
 * Creates a workflow: once validation passes, it inserts the enabled flow row, stores the nodes
 * and paths through FlowStore.Save under the new id, and returns that id as the Id output.
 */
using Mirodor.Domain.Order.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// Adds an enabled workflow with its nodes and paths.
    /// </summary>
    public sealed class CreateFlowCommandHandler : CommandHandler<CreateFlowCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public CreateFlowCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(CreateFlowCommand command, CancellationToken cancellationToken)
        {
            // Invalid input is reported through the command bus and nothing is written.
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            // The flow row is inserted first because FlowStore.Save needs its id; a new flow has
            // no stored nodes yet, so every node is added under a fresh id and the paths are
            // remapped to those ids.
            var id = (int)await _database.Insert(new T_PLAN_FLOW
            {
                FLOW_NAME = command.Name,
                FLOW_FLAG = true,
            });
            await FlowStore.Save(_database, id, command.Nodes, command.Paths);
            Output(nameof(CreateFlowCommand.Id), id);
        }
    }
}
