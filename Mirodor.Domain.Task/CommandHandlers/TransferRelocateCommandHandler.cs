/*
 * Moves stock when a task starts running. For a valid command it loads the task and marks it
 * Running. For pallet-out, apply-out and outfeed tasks, it then moves the stock from the origin
 * cell to the group of the task's destination station and records that group as the transit place.
 * Finally it releases the task's original and destination ids and marks the origin cell Empty. An
 * invalid command only produces notifications.
 */
using AutoMapper;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using System.Threading;

namespace Mirodor.Domain.Task.CommandHandlers
{
    public sealed class TransferRelocateCommandHandler : CommandHandler<TransferRelocateCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly StockProxy _stockProxy;

        public TransferRelocateCommandHandler(ICommandBus commandBus,
            IMapper mapper,
            ITaskRepository taskRepository,
            IWarehouseRepository warehouseRepository,
            StockProxy stockProxy)
        {
            _commandBus = commandBus;
            _taskRepository = taskRepository;
            _warehouseRepository = warehouseRepository;
            _stockProxy = stockProxy;
        }

        public override async System.Threading.Tasks.Task Handle(TransferRelocateCommand command, CancellationToken cancellationToken)
        {
            if (command.ValidationResult.IsValid)
            {
                var task = await _taskRepository.GetTask(command.Id);
                // The status changes for any valid command, before the null and type checks, so
                // other task types become Running without any stock movement.
                await _taskRepository.UpdateStatus(command.Id, TaskState.Running);

                // For these outbound types, task.Destination is read as a station id, not a cell
                // id.
                if (task != null && (task.Type == TaskType.PalletOut || task.Type == TaskType.ApplyOut || task.Type == TaskType.Outfeed))
                {
                    var outStation = await _warehouseRepository.GetStationById(task.Destination);
                    // Group goes through Convert.ToInt32, so it must hold a value convertible to
                    // an integer or the call throws. The timestamp pair joins the task's own
                    // timestamp with the current local time.
                    await _stockProxy.Relocate("Transfer", task.Barcode, spec: null, original: task.Original, destination: System.Convert.ToInt32(outStation.Group), @operator: task.Operator, tag: task.Tag, timestamp: (task.Timestamp, System.DateTime.Now));
                    await _taskRepository.UpdateTransitPlace(command.Id, System.Convert.ToInt32(outStation.Group));
                    // The original and destination ids are both released before the origin cell's
                    // state is set to Empty.
                    await _warehouseRepository.ReleaseCell(task.Original, task.Destination);
                    await _warehouseRepository.UpdateCell(task.Original, "Empty");
                }
            }
            else
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
        }
    }
}
