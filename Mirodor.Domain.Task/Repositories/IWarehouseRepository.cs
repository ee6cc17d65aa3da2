using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Domain.Task.Repositories
{
    public interface IWarehouseRepository
    {
        Task<Station> GetStationById(int id);

        Task<Station> GetStationByName(string name, int warehouse);

        Task<Station> GetStationByDevice(string device, int warehouse);

        Task<Cell> GetCellById(int id);

        Task<Cell> GetCellByName(string name, int warehouse);

        Task<Cell> GetCellByDevice(string device, int warehouse);

        Task<IEnumerable<Cell>> GetFreeCell(int laneway, int? spec, string pallet, int? goodsid);

        Task<IEnumerable<Cell>> GetFreeCell(IEnumerable<int> area, int? spec, string pallet);

        Task<Cell> GetInnerCell(int id);

        Task<Cell> GetOuterCell(int id);

        Task<bool?> IsCell(int id);

        System.Threading.Tasks.Task LockCell(params int[] id);

        System.Threading.Tasks.Task ReleaseCell(params int[] id);

        System.Threading.Tasks.Task DisableCell(string celltag, params int[] id);

        System.Threading.Tasks.Task EnableCell(params int[] id);

        Task<IEnumerable<Cell>> GetFreeCell(string startDevice, int? spec, string pallet, int? goodsid);


        /// <summary>
        /// 根据区域ID查询暂存区
        /// </summary>
        /// <param name="areaid"></param>
        /// <returns></returns>
        Task<Station> GetCacheByArea(int areaid);
        /// <summary>
        /// 查找储位对应的出库口
        /// </summary>
        /// <param name="cellid"></param>
        /// <param name="areaid"></param>
        /// <returns></returns>
        Task<Station> GetOutStationByCell(int cellid, int areaid);
        /// <summary>
        /// 查找储位对应的出库口
        /// </summary>
        /// <param name="cellid"></param>
        /// <param name="areaid"></param>
        /// <returns></returns>
        Task<Station> GetOutStationByCellIgnorePath(int cellid, int areaid);
        /// <summary>
        /// 获取关联库房实体类
        /// </summary>
        /// <param name="id">库房id</param>
        /// <returns></returns>
        Task<Warehouse> GetWarehouse(int id);
        /// <summary>
        /// 设置站点急停状态
        /// </summary>
        /// <param name="stationCode">站点代号</param>
        /// <param name="stationModel">站点模式1单号任务，2单行多号任务，3多行，4单行/1</param>
        /// <param name="stationStatus">站点状态1急停/0正常</param>
        /// <returns></returns>
        System.Threading.Tasks.Task SetEmergency(string stationCode, string stationModel, string stationStatus);
        Task<string> GetStationModel(string stationCode);
        /// <summary>
        /// 修改STATE
        /// </summary>
        /// <param name="id"></param>
        /// <param name="cellState"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task UpdateCell(int id, string cellState);

        /// <summary>
        /// 查找储位对应的 bypass 轨道
        /// </summary>
        /// <param name="cellid">储位ID</param>
        /// <param name="areaid">区域ID，废弃</param>
        /// <param name="palletType">托盘类型</param>
        /// <returns></returns>
        Task<Station> GetBypassStationByCell(int cellid, int areaid, string palletType);

        /// <summary>
        /// 以区域代号查询缓存排
        /// </summary>
        /// <param name="areaCode">区域代号</param>
        /// <returns></returns>
        Task<Station> GetCacheByCode(string areaCode);
        /// <summary>
        /// 获取对接接驳设备的总站设备代号
        /// </summary>
        /// <param name="device">对接工作站设备代号</param>
        /// <returns></returns>
        Task<string> GetPassMoveEndDevice(string device);
    }
}
