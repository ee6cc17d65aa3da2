/*
 * On an infeed-check success event, reports to the WCS through WcsProxy.SendOutput. If the
 * original device is one of four listed codes, a type-1 completion message goes out with the task
 * id and the event's own route. For any other device, the repository is asked for a pass-move end
 * device; if one comes back, a mode-0, type-4 move is sent from the original device to it. If the
 * lookup returns null or empty, nothing is sent.
 */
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
    /// 入库检测成功-WCS AGV
    /// </summary>
    public sealed class InfeedCheckSuccessEventHandler_Wcs : EventHandler<InfeedCheckSuccessEvent>
    {
        /// <summary>
        /// WCS接口
        /// </summary>
        private readonly WcsProxy _wcsProxy;

        /// <summary>
        /// Used only in the default branch, to find the pass-move end device.
        /// </summary>
        private readonly IWarehouseRepository _warehouseRepository;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="warehouseRepository"></param>
        /// <param name="wcsProxy"></param>
        public InfeedCheckSuccessEventHandler_Wcs(IWarehouseRepository warehouseRepository, WcsProxy wcsProxy)
        {
            // Both dependencies are injected and held for the handler's lifetime.
            _warehouseRepository = warehouseRepository;
            _wcsProxy = wcsProxy;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="event"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async override System.Threading.Tasks.Task Handle(InfeedCheckSuccessEvent @event, CancellationToken cancellationToken)
        {
            //省桶缠膜机
            switch (@event.Original.Device)
            {
                // All four codes share the type-1 branch. A device added here skips the end-device
                // lookup.
                case "12201":
                case "12226":
                case "22201":
                case "22226":
                    //入库成功后发送完成报文
                    await _wcsProxy.SendOutput(@event.Id,
                        @event.Original.Warehouse.ToString(),
                        1,
                        @event.Priority.GetValueOrDefault(),
                        @event.Barcode,
                        @event.Original.Device,
                        @event.Destination.Device,
                        @event.Destination.Warehouse.ToString(),
                        @event.Timestamp,
                        @event.Operator);
                    break;
                default:
                    // The lookup is keyed by the original device alone.
                    var endDevice = await _warehouseRepository.GetPassMoveEndDevice(@event.Original.Device);
                    if (!string.IsNullOrEmpty(endDevice))
                    {
                        // Mode 0 is passed where the other branch passes the task id. The elevator
                        // argument comes from the first character of endDevice: even gives "2" and
                        // odd gives "1". For example, "31005" gives 3 % 2 = 1, so "1"; "22010"
                        // gives "2". int.Parse throws if that character is not a digit. A null
                        // Priority is sent as 0.
                        await _wcsProxy.SendOutput(0,//模式0
                                @event.Original.Warehouse.ToString(),
                                4,//WMS指令类型
                                @event.Priority.GetValueOrDefault(),
                                @event.Barcode,
                                @event.Original.Device,
                                endDevice,
                                int.Parse(endDevice.Substring(0, 1)) % 2 == 0 ? "2" : "1",//电梯编号
                                @event.Timestamp,
                                @event.Operator);
                    }
                    break;
            }
        }
    }
}
