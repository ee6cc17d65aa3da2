/*
 * Validates the id and refuses a type that is missing or already disabled, then turns its flag
 * off; the row itself stays, and orders already of this type are not touched.
 */
using Mirodor.Domain.Order.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// Disables an order type (TYPE_FLAG, which the type list filters on).
    /// </summary>
    public sealed class DeleteTypeCommandHandler : CommandHandler<DeleteTypeCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public DeleteTypeCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(DeleteTypeCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            // An already disabled type counts as missing, so a second delete is reported instead
            // of repeated.
            if (await _database.From<T_PLAN_TYPE>().Where(t => t.TYPE_ID == command.Id && t.TYPE_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(DeleteTypeCommand.Id), "类型不存在", command.Id, default, cancellationToken); return; }

            // Create and modify only check codes among enabled types, so once this flag is off the
            // code is free for a new type.
            await _database.From<T_PLAN_TYPE>().Where(t => t.TYPE_ID == command.Id).Update(t => new T_PLAN_TYPE { TYPE_FLAG = false });
        }
    }
}
