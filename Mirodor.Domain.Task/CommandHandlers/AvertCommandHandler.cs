/*
 * Handles an AvertCommand by asking the warehouse repository for the outer cell of the target
 * cell. When that cell holds a pallet, the strategy's transfer command becomes a relocation. An
 * invalid command or a missing avert destination is reported through the command bus. A missing
 * outer cell or an empty one ends the handler silently. The transfer takes the original command's
 * Priority, Previous and Timestamp and is tagged with AvertCommand.Feature before it runs.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.Strategies;
using System.Linq;
using System.Threading;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 规避：双深货位的内侧货位入库或出库前，先把外侧货位的托盘移到同巷道的空闲货位。
    /// 需要移库时输出移库任务标识，无需移库时 Id 保持为空。
    /// </summary>
    public sealed class AvertCommandHandler : CommandHandler<AvertCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly INotification _notifications;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly AvertContext<AvertStrategy_Simple> _avertContext;

        public AvertCommandHandler(ICommandBus commandBus, INotification notifications, IWarehouseRepository warehouseRepository, AvertContext<AvertStrategy_Simple> avertContext)
        {
            _commandBus = commandBus;
            _notifications = notifications;
            _warehouseRepository = warehouseRepository;
            _avertContext = avertContext;
        }

        public override async Task Handle(AvertCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            // 外侧货位：没有（外侧或单深货位）则无需规避
            var outer = await _warehouseRepository.GetOuterCell(command.Cell.Id);
            if (outer is null) return;

            // 策略给出的移库命令没有条码时，外侧货位无库存
            var transfer = await _avertContext.AutoCommand(outer);
            if (transfer.Barcode is null) return;
            // The failure is reported against the outer cell's name, not against the requested
            // cell.
            if (transfer.Destination is null) { await _commandBus.Notify(nameof(AvertCommand.Cell), "未找到规避货位", outer.Name, default, cancellationToken); return; }

            transfer.Priority = command.Priority;
            transfer.Previous = command.Previous;
            transfer.Tag = AvertCommand.Feature;
            transfer.Timestamp = command.Timestamp;
            await _commandBus.Execute(transfer, cancellationToken);
            // Any notification raised while handling, including one raised while executing the
            // transfer, suppresses this output.
            if (!_notifications.Any()) this.Output(nameof(AvertCommand.Id), transfer.Id);
        }
    }
}
