/*
 * Disables the named cells of one warehouse and reports, for each name, whether this call changed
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
    /// 禁用货位。 States 与 Cells 一一对应：true 已禁用，false 原已禁用，null 货位不存在。
    /// </summary>
    public sealed class DisableCommandHandler : CommandHandler<DisableCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IWarehouseRepository _warehouseRepository;

        public DisableCommandHandler(ICommandBus commandBus, IWarehouseRepository warehouseRepository)
        {
            _commandBus = commandBus;
            _warehouseRepository = warehouseRepository;
        }

        public override async Task Handle(DisableCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                // states gets one entry per requested name, in input order and including
                // duplicates. ids holds only the cells that were found.
                var states = new List<bool?>();
                var ids = new List<int>();
                foreach (var name in command.Cells)
                {
                    var cell = await _warehouseRepository.GetCellByName(name, command.Warehouse);
                    // An entry is true if the cell was not yet disabled, false if it already was,
                    // and null if the name is unknown. For example, names [A, B, X] with B
                    // disabled and X missing give [true, false, null].
                    states.Add(cell == null ? null : cell.State != CellState.Disabled);
                    if (cell != null) ids.Add(cell.Id);
                }
                // Every found id, including already-disabled ones, is passed with command.CellTag
                // in one call. Empty Cells passes an empty array.
                await _warehouseRepository.DisableCell(command.CellTag, ids.ToArray());
                Output(nameof(command.States), states);
            }
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}
