/*
 * Validates the command, refuses a code held by an enabled category, then inserts the category
 * with CLASS_FLAG set and returns its new id through the Id output. A refusal is sent as a bus
 * notification and ends the handler before the insert.
 */
using Mirodor.Domain.Material.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Material.CommandHandlers
{
    /// <summary>
    /// Adds an enabled category. A code already used by an enabled category is refused.
    /// </summary>
    public sealed class CreateCategoryCommandHandler : CommandHandler<CreateCategoryCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public CreateCategoryCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(CreateCategoryCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            // A disabled category's code does not count, so a code can be used again once the
            // category holding it is disabled.
            if (await _database.From<T_GOODS_CLASS>().Where(c => c.CLASS_CODE == command.Code && c.CLASS_FLAG == true).Single() != null) { await _commandBus.Notify(nameof(CreateCategoryCommand.Code), "品类编码已存在", command.Code, default, cancellationToken); return; }

            // Parent is written as given; this handler runs no lookup on it.
            var id = await _database.Insert(new T_GOODS_CLASS
            {
                CLASS_PARENT_ID = command.Parent,
                CLASS_CODE = command.Code,
                CLASS_NAME = command.Name,
                CLASS_FLAG = true,
            });
            Output(nameof(CreateCategoryCommand.Id), id);
        }
    }
}
