/*
 * Enables the named cells of one warehouse and reports, for each name, whether this call changed
 * it.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Repositories;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 启用货位。 States 与 Cells 一一对应：true 已启用，false 原已启用，null 货位不存在。
    /// </summary>
    public sealed class EnableCommandHandler : CommandHandler<EnableCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IWarehouseRepository _warehouseRepository;

        public EnableCommandHandler(ICommandBus commandBus, IWarehouseRepository warehouseRepository)
        {
            _commandBus = commandBus;
            _warehouseRepository = warehouseRepository;
        }

        public override async Task Handle(EnableCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                var states = new List<bool?>();
                var ids = new List<int>();
                // One state is added per name, in input order. Only cells that are found
                // contribute ids.
                foreach (var name in command.Cells)
                {
                    var cell = await _warehouseRepository.GetCellByName(name, command.Warehouse);
                    // An entry is true if the cell was disabled before this call, false if it was
                    // in any other state, and null if the name is unknown. For example, [A, B, X]
                    // with only A disabled gives [true, false, null].
                    states.Add(cell == null ? null : cell.State == CellState.Disabled);
                    if (cell != null) ids.Add(cell.Id);
                }
                // Every found id goes to EnableCell, including cells that were not disabled.
                // Unlike disabling, no cell tag is passed.
                await _warehouseRepository.EnableCell(ids.ToArray());
                Output(nameof(command.States), states);
            }
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
