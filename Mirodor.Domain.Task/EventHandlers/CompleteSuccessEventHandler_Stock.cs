using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using System;
using System.Threading;

namespace Mirodor.Domain.Task.EventHandlers
{
    /// <summary>
    /// 完成成功-库存
    /// </summary>
    public sealed class CompleteSuccessEventHandler_Stock : EventHandler<CompleteSuccessEvent>
    {
        /// <summary>
        /// 库存接口
        /// </summary>
        private readonly StockProxy _stockProxy;

        /// <summary>
        /// 储位状态
        /// </summary>
        private readonly IWarehouseRepository _warehouseRepository;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="stockProxy"></param>
        /// <param name="warehouseRepository"></param>
        public CompleteSuccessEventHandler_Stock(StockProxy stockProxy, IWarehouseRepository warehouseRepository)
        {
            // Infeed, outfeed and transfer tasks raise this event (the outbound kinds are written
            // by AutoOut in the complete handler): the stock follows the pallet from the task's
            // origin to its destination, recorded from the task's creation to now, and the origin
            // cell is left empty, the destination cell full (stations are not cells and are left
            // alone). A report task moves nothing.
            _stockProxy = stockProxy;
            _warehouseRepository = warehouseRepository;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="event"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async override System.Threading.Tasks.Task Handle(CompleteSuccessEvent @event, CancellationToken cancellationToken)
        {
            //完成后库存移到终点
            if (@event.Type == TaskType.Report) return;
            await _stockProxy.Relocate(@event.Type.ToString(),
                @event.Barcode,
                null,
                @event.Original,
                @event.Destination,
                @event.Operator,
                @event.Tag,
                (@event.Created, @event.Timestamp));
            await _warehouseRepository.UpdateCell(@event.Original, "Empty");
            await _warehouseRepository.UpdateCell(@event.Destination, "Full");
        }
    }
}
