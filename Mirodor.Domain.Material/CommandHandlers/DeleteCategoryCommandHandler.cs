using Mirodor.Domain.Material.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Material.CommandHandlers
{
    /// <summary>
    /// Disables the enabled categories among the ids (CLASS_FLAG, which the category tree filters on) and
    /// leaves in Id only those. Unknown or already deleted ids drop out without a notification.
    /// </summary>
    public sealed class DeleteCategoryCommandHandler : CommandHandler<DeleteCategoryCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public DeleteCategoryCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(DeleteCategoryCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            var ids = command.Id.ToArray();
            var deleted = (await _database.From<T_GOODS_CLASS>().Where(c => ids.Contains(c.CLASS_ID) && c.CLASS_FLAG == true).Select()).Select(c => c.CLASS_ID).ToArray();
            if (deleted.Any()) await _database.From<T_GOODS_CLASS>().Where(c => deleted.Contains(c.CLASS_ID)).Update(c => new T_GOODS_CLASS { CLASS_FLAG = false });
            Output(nameof(DeleteCategoryCommand.Id), deleted);
        }
    }
}
