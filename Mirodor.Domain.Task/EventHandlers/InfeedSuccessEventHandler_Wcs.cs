using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Threading;
using System.Threading.Tasks;

namespace Mirodor.Domain.Task.EventHandlers
{
    /// <summary>
    /// 入库成功-WCS AGV
    /// </summary>
    public sealed class InfeedSuccessEventHandler_Wcs : EventHandler<InfeedSuccessEvent>
    {
        /// <summary>
        /// WCS接口
        /// </summary>
        private readonly WcsProxy _wcsProxy;

        private readonly IWarehouseRepository _warehouseRepository;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="warehouseRepository"></param>
        /// <param name="wcsProxy"></param>
        public InfeedSuccessEventHandler_Wcs(IWarehouseRepository warehouseRepository, WcsProxy wcsProxy)
        {
            _warehouseRepository = warehouseRepository;
            // Handle sends a type-1 message for every automatic infeed success; a manual infeed is
            // completed at once and sends nothing. A null Priority goes out as 0, and both
            // warehouses are sent as strings.
            _wcsProxy = wcsProxy;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="event"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async override System.Threading.Tasks.Task Handle(InfeedSuccessEvent @event, CancellationToken cancellationToken)
        {
            //入库成功后发送完成报文
            if (!@event.Manual) await _wcsProxy.SendOutput(@event.Id,
                @event.Original.Warehouse.ToString(),
                1,
                @event.Priority.GetValueOrDefault(),
                @event.Barcode,
                @event.Original.Device,
                @event.Destination.Device,
                @event.Destination.Warehouse.ToString(),
                @event.Timestamp,
                @event.Operator);
        }
    }
}
