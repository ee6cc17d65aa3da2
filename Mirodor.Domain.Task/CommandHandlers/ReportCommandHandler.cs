/*
 * Records a report task straight from the command, with no validation check, barcode check or
 * notification. The command is mapped to a task and its type is forced to Report. Original is
 * taken from the command's Destination and the time is set to now. The saved id is returned as
 * output.
 */
using AutoMapper;
using MediatR;
using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Task.Models;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Infrastructure.Configuration;
using Mirodor.Infrastructure.Soap;
using System;
using System.Threading;
using System.Threading.Tasks;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.SharedServices.Proxies;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;
    public sealed class ReportCommandHandler : CommandHandler<ReportCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly INotification _notifications;
        private readonly IMapper _mapper;
        private readonly ITaskRepository _taskRepository;
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly BarcodeInterpreter _barcodeInterpreter;
        private readonly BarcodeValidator _barcodeValidator;
        private readonly StockProxy _stockProxy;

        /// <summary>
        /// 构造函数，为属性赋值，通过依赖注入获取各类服务（仓储，代理等）的实例
        /// </summary>
        public ReportCommandHandler(ICommandBus commandBus,
            INotification notifications,
            IMapper mapper,
            ITaskRepository taskRepository,
            IWarehouseRepository warehouseRepository,
            BarcodeInterpreter barcodeInterpreter,
            BarcodeValidator barcodeValidator,
            StockProxy stockProxy)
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

        /// <summary>
        /// 超大盘点记录
        /// </summary>
        public override async Task Handle(ReportCommand command, CancellationToken cancellationToken)
        {
            var task = _mapper.Map<Models.Task>(command);
            task.Type = TaskType.Report;
            // The command's Destination is stored as the task's Original, so a Destination of 12
            // gives Original 12.
            task.Original = (int)command.Destination;
            // Timestamp always comes from the clock here, replacing whatever the mapper set.
            task.Timestamp = DateTime.Now;
            int id = await _taskRepository.CreateTask(task);
            // The id returned by CreateTask is handed back under "Id".
            Output("Id", id);
        }
    }
}
