/*
 * Validates the command, refuses a code held by an enabled material, inserts the material with
 * GOODS_FLAG set and outputs its new id. Each refusal is a bus notification that ends the handler
 * before the insert.
 */
using Mirodor.Domain.Material.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Material.CommandHandlers
{
    /// <summary>
    /// Adds an enabled material. A code already used by an enabled material is refused.
    /// </summary>
    public sealed class CreateMaterialCommandHandler : CommandHandler<CreateMaterialCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public CreateMaterialCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(CreateMaterialCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            // Uniqueness counts enabled materials only, so a code whose only holder is disabled
            // passes.
            if (await _database.From<T_GOODS_MAIN>().Where(g => g.GOODS_CODE == command.Code && g.GOODS_FLAG == true).Single() != null) { await _commandBus.Notify(nameof(CreateMaterialCommand.Code), "物料编码已存在", command.Code, default, cancellationToken); return; }

            // Category and Group go into CLASS_ID and TYPE_ID as given; neither is looked up here.
            var id = await _database.Insert(new T_GOODS_MAIN
            {
                CLASS_ID = command.Category,
                TYPE_ID = command.Group,
                GOODS_CODE = command.Code,
                GOODS_NAME = command.Name,
                GOODS_FLAG = true,
            });
            Output(nameof(CreateMaterialCommand.Id), id);
        }
    }
}
