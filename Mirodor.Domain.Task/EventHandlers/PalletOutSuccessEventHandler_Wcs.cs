/*
 * Sends a type-2 completion message to the WCS when a pallet outfeed succeeds, only for events
 * that are not manual and have no previous task; others send nothing. It uses the same type code
 * as the outfeed handler, so both event kinds reach the WCS as the same message type. Both
 * warehouses go out as strings and a null Priority as 0.
 */
using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.SharedServices.Proxies;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mirodor.Domain.Task.EventHandlers
{
    /// <summary>
    /// 出库成功-WCS ASRS
    /// </summary>
    public sealed class PalletOutSuccessEventHandler_Wcs : EventHandler<PalletOutSuccessEvent>
    {
        /// <summary>
        /// WCS接口
        /// </summary>
        private readonly WcsProxy _wcsProxy;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="wcsProxy"></param>
        public PalletOutSuccessEventHandler_Wcs(WcsProxy wcsProxy)
        {
            // Handle makes at most one SendOutput call per event. The call is awaited, so a proxy
            // failure propagates to whoever raised the event.
            _wcsProxy = wcsProxy;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="event"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async override System.Threading.Tasks.Task Handle(PalletOutSuccessEvent @event, CancellationToken cancellationToken)
        {
            //非手动
            if (!@event.Manual)
            {
                //不存在上一个任务
                if (!@event.Previous.HasValue)
                {
                    //出库成功后发送完成报文
                    await _wcsProxy.SendOutput(@event.Id,
                        @event.Original.Warehouse.ToString(),
                        2,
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
}
