/*
 * Validates the command, checks the code, inserts the row and publishes its id as the Id output;
 * any failed check is reported through the command bus and ends the call with nothing written.
 */
using Mirodor.Domain.Order.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Newtonsoft.Json;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// Adds an enabled order type; No and Menu are kept as JSON. A code already used by an enabled
    /// type is refused.
    /// </summary>
    public sealed class CreateTypeCommandHandler : CommandHandler<CreateTypeCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public CreateTypeCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(CreateTypeCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            // Only enabled types count, so the code of a disabled type can be used again; for
            // example, after type A is disabled, a new type may take code A.
            if (await _database.From<T_PLAN_TYPE>().Where(t => t.TYPE_CODE == command.Code && t.TYPE_FLAG == true).Single() != null) { await _commandBus.Notify(nameof(CreateTypeCommand.Code), "类型编码已存在", command.Code, default, cancellationToken); return; }

            // A null No or Menu is stored as a null column, not as JSON text.
            var id = await _database.Insert(new T_PLAN_TYPE
            {
                TYPE_CODE = command.Code,
                TYPE_NAME = command.Name,
                TYPE_NO = command.No == null ? null : JsonConvert.SerializeObject(command.No),
                TYPE_MENU = command.Menu == null ? null : JsonConvert.SerializeObject(command.Menu),
                TYPE_FLAG = true,
            });
            Output(nameof(CreateTypeCommand.Id), id);
        }
    }
}
