using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.SharedServices.Proxies;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mirodor.Domain.Task.EventHandlers
{
    /// <summary>
    /// 转移成功-WCS AGV
    /// </summary>
    public sealed class TransferSuccessEventHandler_Wcs : EventHandler<TransferSuccessEvent>
    {
        /// <summary>
        /// WCS接口
        /// </summary>
        private readonly WcsProxy _wcsProxy;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="wcsProxy"></param>
        public TransferSuccessEventHandler_Wcs(WcsProxy wcsProxy)
        {
            // Handle reports only automatic transfers that have no previous task, as message type
            // 3: a transfer chained to an avert is issued again when the avert completes. A null
            // Priority goes out as 0.
            _wcsProxy = wcsProxy;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="event"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async override System.Threading.Tasks.Task Handle(TransferSuccessEvent @event, CancellationToken cancellationToken)
        {
            //非手动，且不存在上一个任务
            if (!@event.Manual && !@event.Previous.HasValue)
            {
                //转移成功后发送完成报文
                await _wcsProxy.SendOutput(@event.Id,
                    @event.Original.Warehouse.ToString(),
                    3,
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
}
