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
            // Handle reports every automatic transfer as message type 3. Previous is not checked
            // here, so chained transfers are reported too, and manual ones are not. A null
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
            //非手动
            if (!@event.Manual)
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
