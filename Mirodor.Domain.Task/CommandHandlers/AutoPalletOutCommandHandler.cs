/*
 * Requests an automatic empty-pallet outbound for a device by sending an ApplyOutCommand of type
 * PalletOut for a single goods id. Before that it checks how many pallet-out tasks the device
 * already has and whether a pallet is already returning from the infeed device. In either case it
 * only reports a message and creates no work.
 */
using AutoMapper;
using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.Models;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using Mirodor.Infrastructure.Configuration;
using Newtonsoft.Json;
namespace Mirodor.Domain.Task.CommandHandlers
{
    public sealed class AutoPalletOutCommandHandler : CommandHandler<AutoPalletOutCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly BarcodeInterpreter _barcodeInterpreter;
        private readonly BarcodeValidator _barcodeValidator;
        private readonly StockProxy _stockProxy;
        public AutoPalletOutCommandHandler(ICommandBus commandBus, INotification notifications, IMapper mapper, ITaskRepository taskRepository, IWarehouseRepository warehouseRepository, BarcodeInterpreter barcodeInterpreter, BarcodeValidator barcodeValidator, StockProxy stockProxy)
        {
            _commandBus = commandBus;
            _notifications = notifications;
            _mapper = mapper;
            _taskRepository = taskRepository;
            _warehouseRepository = warehouseRepository;
            _barcodeInterpreter = barcodeInterpreter;
            _barcodeValidator = barcodeValidator;
            _stockProxy = stockProxy;
        }
        public override async System.Threading.Tasks.Task Handle(AutoPalletOutCommand command, CancellationToken cancellationToken)
        {
            // A count below 3 lets the request go ahead; with 3 or more, the else branch only
            // reports a message.
            if (await _taskRepository.GetPalletOutManageCount(command.Device) < 3)
            {
                // When an empty pallet is already moving back from InfeedDevice for this GoodsId,
                // it is conveyed on directly, so no outbound is requested.
                if (await _taskRepository.HasMovePalletFromLaXian(command.InfeedDevice,command.GoodsId))
                { 
                    await _commandBus.Notify("Message", $"{command.Device}自动空托盘出库：存在空托盘回库，直接输送",token:cancellationToken);
                    return;
                }
                // ApplyOutCommand takes a list of materials, so the single GoodsId is wrapped in a
                // list.
                List<int> materials = new List<int>();
                materials.Add(command.GoodsId);
                // Warehouse is 1 when Device starts with "1" and 2 otherwise, so "1203" gives 1
                // and "2301" gives 2. The "device:" prefix makes ApplyOutCommandHandler find the
                // station by device. Qty 1 puts that handler on its quantity path.
                await _commandBus.Execute(new ApplyOutCommand
                {
                    Warehouse = command.Device.Substring(0, 1) == "1"? 1 : 2,
                    Operator = -1,
                    Destination = $"device:{command.Device}",
                    Priority = 0,
                    Manual = false,
                    Transaction = "PalletOut",
                    Materials = materials,
                    Qty = 1,
                    Qc = "ok",
                    enable = true,
                    IsLocal = "1"
                });

            } else
            {
                await _commandBus.Notify("Message", $"{command.Device}空托盘出库任务 >= 4不需处理",token: cancellationToken);
            }
        }
    }
}
