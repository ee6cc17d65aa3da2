/*
 * Validates the id and refuses a flow that is missing or already disabled, then sets its flag to
 * false; the flow row and its nodes and paths stay in the database.
 */
using Mirodor.Domain.Order.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// Disables a workflow (FLOW_FLAG, which the flow list filters on).
    /// </summary>
    public sealed class DeleteFlowCommandHandler : CommandHandler<DeleteFlowCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public DeleteFlowCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(DeleteFlowCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            // Only enabled rows match, so disabling a flow twice is reported as a missing flow.
            if (await _database.From<T_PLAN_FLOW>().Where(f => f.FLOW_ID == command.Id && f.FLOW_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(DeleteFlowCommand.Id), "流程不存在", command.Id, default, cancellationToken); return; }

            // Only the flag changes; orders referring to this flow are not touched.
            await _database.From<T_PLAN_FLOW>().Where(f => f.FLOW_ID == command.Id).Update(f => new T_PLAN_FLOW { FLOW_FLAG = false });
        }
    }
}
