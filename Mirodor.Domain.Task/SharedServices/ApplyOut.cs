/*
 * Raises a pallet outbound request for a station. It finds the station from the device and the
 * numeric warehouse code, asks the material domain through MaterialProxy for the material matching
 * the station's first pallet type, and sends an ApplyOutCommand for one unit of that material to
 * the device. If no material comes back, it sends a notification naming the device and stops
 * without a command.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Models;
using Mirodor.Domain.Task.Repositories;
using Mirodor.Domain.Task.SharedServices.Proxies;
using Newtonsoft.Json;

namespace Mirodor.Domain.Task.SharedServices;
using Task = System.Threading.Tasks.Task;

public sealed class ApplyOut
{
    private readonly ICommandBus _commandBus;
    private readonly IWarehouseRepository _warehouseRepository;
    private readonly MaterialProxy _materialProxy;
    public ApplyOut(ICommandBus commandBus, MaterialProxy materialProxy, IWarehouseRepository warehouseRepository)
    {
        _commandBus = commandBus;
        _materialProxy = materialProxy;
        _warehouseRepository = warehouseRepository;
    }

    /// <summary>
    /// 出库
    /// </summary>
    /// <param name="warehouseCode"></param>
    /// <param name="deviceCode"></param>
    /// <param name="barcode"></param>
    /// <param name="tag"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task Handler(string warehouseCode, string deviceCode, string barcode, string tag,
        CancellationToken cancellationToken)
    {

        // warehouseCode must parse as an integer; Convert.ToInt32 throws FormatException on other
        // text and turns null into 0.
        var station = await _warehouseRepository.GetStationByDevice(deviceCode,Convert.ToInt32( warehouseCode));
        var lsGoods = new List<int>();

        // Passes a null id, the first pallet type as the code and false for bLike; Pallet must
        // hold at least one entry or First throws.
        var goodInfo = JsonConvert.DeserializeObject<Material>(await _materialProxy.GetMaterial(null, station.Pallet.First(), false));
        if (goodInfo == null)
        {
            await _commandBus.Notify("deviceCode", "未找到站台(" + deviceCode + ")对应的托盘类型信息，请联系管理员", deviceCode, null, cancellationToken);
            return;
        }
         lsGoods.Add(goodInfo.Id);

        await _commandBus.Execute(new ApplyOutCommand
        {
            Warehouse = station.Warehouse,
            Operator =-1,
            Tag = tag,
            Destination = "device:"+ deviceCode,
            Priority =0,
            Manual =false,
            Transaction ="PalletOut", 
            Materials= lsGoods,
            Qty =1,
            Qc = "ok",
            enable =true,
            IsLocal ="1",
        },default);
    }
}
