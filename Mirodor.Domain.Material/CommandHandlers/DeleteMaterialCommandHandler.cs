using Mirodor.Domain.Material.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Material.CommandHandlers
{
    /// <summary>
    /// Disables the enabled materials among the ids (GOODS_FLAG, which every list filters on) and
    /// leaves in Id only those. Unknown or already deleted ids drop out without a notification.
    /// </summary>
    public sealed class DeleteMaterialCommandHandler : CommandHandler<DeleteMaterialCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public DeleteMaterialCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(DeleteMaterialCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            var ids = command.Id.ToArray();
            var deleted = (await _database.From<T_GOODS_MAIN>().Where(g => ids.Contains(g.GOODS_ID) && g.GOODS_FLAG == true).Select()).Select(g => g.GOODS_ID).ToArray();
            if (deleted.Any()) await _database.From<T_GOODS_MAIN>().Where(g => deleted.Contains(g.GOODS_ID)).Update(g => new T_GOODS_MAIN { GOODS_FLAG = false });
            Output(nameof(DeleteMaterialCommand.Id), deleted);
        }
    }
}
