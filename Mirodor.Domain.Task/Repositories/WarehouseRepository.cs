/*
 * Maps rows of T_WH_CELL to either storage cells or stations, picks free cells for put-away, and
 * walks T_WH_PATH to find reachable cells and the outfeed, bypass or pass-move end points. It also
 * keeps the lock, run and emergency states. One row type serves all of these: CELL_TYPE decides
 * whether ToCell or ToStation reads a row, and cell lookups and updates filter on the Cell type,
 * so stations pass through them unchanged. The FreeCell SQL is the shared base of the three
 * GetFreeCell overloads, each of which appends its own filter. The device overload also splices a
 * path join into the SELECT by string replacement, so that opening text must stay exactly as
 * written. Neighbour finds the other depth of a double-deep position by matching every coordinate
 * except CELL_DEEP.
 */
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Models;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mirodor.Domain.Task.Repositories
{
    /// <summary>
    /// 库房仓储：储位、站台（含区域缓存）与路径都在 T_WH_CELL / T_WH_PATH 中。
    /// 储位的 CELL_TYPE 为 Cell，站台为 Station，区域缓存为 Cache。
    /// </summary>
    public sealed class WarehouseRepository : IWarehouseRepository
    {
        /// <summary>
        /// Type value of storage cells. Station lookups match any other value, so caches count as
        /// stations there.
        /// </summary>
        private const string CellType = "Cell";
        /// <summary>
        /// Type value of an area's buffer row, which GetCacheByArea reads as a Station.
        /// </summary>
        private const string CacheType = "Cache";

        /// <summary>
        /// 空闲储位：启用、未锁、空（且无库存），托盘类型与规格相符；远端（深2）储位要求同位置的近端储位也空且未锁。
        /// 给出物料时，近端储位的远端已有其他物料的不选，双深位只放同一种物料。
        /// </summary>
        private const string FreeCell = @"SELECT c.* FROM T_WH_CELL c
WHERE c.CELL_TYPE = 'Cell' AND c.RUN_STATUS = 'Enabled' AND COALESCE(c.CELL_FLAG, 1) = 1 AND c.LOCK_STATUS = '0' AND c.CELL_STATUS = 'Empty'
  AND NOT EXISTS (SELECT 1 FROM T_STORAGE_MAIN t WHERE t.CELL_ID = c.CELL_ID)
  AND (c.CELL_PALLET IS NULL OR c.CELL_PALLET = '' OR @pallet IS NULL OR FIND_IN_SET(@pallet, c.CELL_PALLET) > 0)
  AND (c.CELL_SPEC IS NULL OR @spec IS NULL OR c.CELL_SPEC >= @spec)
  AND NOT EXISTS (SELECT 1 FROM T_WH_CELL o WHERE c.CELL_DEEP > 1 AND o.CELL_TYPE = 'Cell' AND o.WAREHOUSE_ID = c.WAREHOUSE_ID AND o.CELL_LANEWAY = c.CELL_LANEWAY
      AND o.CELL_ROW = c.CELL_ROW AND o.CELL_COLUMN = c.CELL_COLUMN AND o.CELL_TIER = c.CELL_TIER AND o.CELL_DEEP < c.CELL_DEEP
      AND (o.LOCK_STATUS <> '0' OR o.CELL_STATUS <> 'Empty' OR EXISTS (SELECT 1 FROM T_STORAGE_MAIN t WHERE t.CELL_ID = o.CELL_ID)))
  AND (@goods IS NULL OR NOT EXISTS (SELECT 1 FROM T_WH_CELL i JOIN T_STORAGE_MAIN s ON s.CELL_ID = i.CELL_ID JOIN T_STORAGE_LIST l ON l.STORAGE_ID = s.STORAGE_ID
      WHERE i.CELL_TYPE = 'Cell' AND i.WAREHOUSE_ID = c.WAREHOUSE_ID AND i.CELL_LANEWAY = c.CELL_LANEWAY AND i.CELL_ROW = c.CELL_ROW
      AND i.CELL_COLUMN = c.CELL_COLUMN AND i.CELL_TIER = c.CELL_TIER AND i.CELL_DEEP > c.CELL_DEEP AND l.GOODS_ID <> @goods))";

        /// <summary>
        /// Shared by every query; nothing is cached between calls, so each result reflects the
        /// database at the time of the call.
        /// </summary>
        private readonly IDefaultDb _database;

        public WarehouseRepository(IDefaultDb database)
        {
            _database = database;
        }

        /// <summary>
        /// Any non-Cell row matches, caches included.
        /// </summary>
        public async Task<Station> GetStationById(int id) =>
            ToStation(await _database.From<T_WH_CELL>().Where(c => c.CELL_ID == id && c.CELL_TYPE != CellType).Single());

        /// <summary>
        /// InWarehouse drops the warehouse filter when 0 is passed. The cell lookups below compare
        /// WAREHOUSE_ID directly, so GetCellByName with warehouse 0 only matches rows whose
        /// WAREHOUSE_ID is 0.
        /// </summary>
        public async Task<Station> GetStationByName(string name, int warehouse) =>
            ToStation(await InWarehouse(_database.From<T_WH_CELL>().Where(c => c.CELL_NAME == name && c.CELL_TYPE != CellType), warehouse).Single());

        public async Task<Station> GetStationByDevice(string device, int warehouse) =>
            ToStation(await InWarehouse(_database.From<T_WH_CELL>().Where(c => c.CELL_CODE == device && c.CELL_TYPE != CellType), warehouse).Single());

        /// <summary>
        /// Restricted to Cell rows, so a station id finds no row and the result is null.
        /// </summary>
        public async Task<Cell> GetCellById(int id) =>
            ToCell(await _database.From<T_WH_CELL>().Where(c => c.CELL_ID == id && c.CELL_TYPE == CellType).Single());

        public async Task<Cell> GetCellByName(string name, int warehouse) =>
            ToCell(await _database.From<T_WH_CELL>().Where(c => c.CELL_NAME == name && c.WAREHOUSE_ID == warehouse && c.CELL_TYPE == CellType).Single());

        public async Task<Cell> GetCellByDevice(string device, int warehouse) =>
            ToCell(await _database.From<T_WH_CELL>().Where(c => c.CELL_CODE == device && c.WAREHOUSE_ID == warehouse && c.CELL_TYPE == CellType).Single());

        /// <summary>
        /// The appended condition lands in FreeCell's outer WHERE, because the base text ends with
        /// the closing parenthesis of its last AND clause. goodsid switches on the same-material
        /// rule for double-deep positions. No ORDER BY is added, so the order of the cells is left
        /// to the database.
        /// </summary>
        public async Task<IEnumerable<Cell>> GetFreeCell(int laneway, int? spec, string pallet, int? goodsid) =>
            (await _database.SqlQuery<T_WH_CELL>(FreeCell + " AND c.CELL_LANEWAY = @laneway",
                new Dictionary<string, object> { ["@pallet"] = pallet, ["@spec"] = spec, ["@goods"] = goodsid, ["@laneway"] = laneway })).Select(ToCell);

        public async Task<IEnumerable<Cell>> GetFreeCell(IEnumerable<int> area, int? spec, string pallet)
        {
            // A null or empty area list returns no cells without querying, since an empty IN ()
            // list would be invalid SQL.
            var areas = area?.ToArray() ?? Array.Empty<int>();
            if (areas.Length == 0) return Enumerable.Empty<Cell>();
            // @goods must still be supplied because the shared SQL references it; passing null
            // switches the same-material check off.
            var parameters = new Dictionary<string, object> { ["@pallet"] = pallet, ["@spec"] = spec, ["@goods"] = null };
            // One numbered parameter per area: areas {5, 9} give @area0 = 5 and @area1 = 9, and
            // the clause AND c.AREA_ID IN (@area0, @area1).
            for (var i = 0; i < areas.Length; i++) parameters[$"@area{i}"] = areas[i];
            return (await _database.SqlQuery<T_WH_CELL>(FreeCell + $" AND c.AREA_ID IN ({string.Join(", ", areas.Select((_, i) => $"@area{i}"))})", parameters)).Select(ToCell);
        }

        /// <summary>
        /// A step of +1 looks one depth further in at the same laneway, row, column and tier.
        /// </summary>
        public async Task<Cell> GetInnerCell(int id) => await Neighbour(id, +1);

        /// <summary>
        /// A step of -1 looks one depth nearer.
        /// </summary>
        public async Task<Cell> GetOuterCell(int id) => await Neighbour(id, -1);

        /// <summary>
        /// Three outcomes: null when no row has the id, true for a storage cell, and false for a
        /// station or cache.
        /// </summary>
        public async Task<bool?> IsCell(int id)
        {
            var cell = await _database.From<T_WH_CELL>().Where(c => c.CELL_ID == id).Single();
            return cell == null ? null : cell.CELL_TYPE == CellType;
        }

        public async System.Threading.Tasks.Task LockCell(params int[] id)
        {
            // With nothing to lock, no update is sent.
            if (id == null || id.Length == 0) return;
            // Station and cache ids in the list are skipped by the Cell filter. LOCK_STATUS '1' is
            // what ToCell reports as Selected and what FreeCell excludes.
            await _database.From<T_WH_CELL>().Where(c => id.Contains(c.CELL_ID) && c.CELL_TYPE == CellType).Update(c => new T_WH_CELL { LOCK_STATUS = "1" });
        }

        /// <summary>
        /// 释放储位；站台、中转位等非储位的标识被忽略
        /// </summary>
        public async System.Threading.Tasks.Task ReleaseCell(params int[] id)
        {
            // FreeCell requires '0', so a released cell can be chosen again if it is otherwise
            // free.
            if (id == null || id.Length == 0) return;
            await _database.From<T_WH_CELL>().Where(c => id.Contains(c.CELL_ID) && c.CELL_TYPE == CellType).Update(c => new T_WH_CELL { LOCK_STATUS = "0" });
        }

        public async System.Threading.Tasks.Task DisableCell(string celltag, params int[] id)
        {
            if (id == null || id.Length == 0) return;
            // The enum name is stored because ToCell reads RUN_STATUS back with Enum.TryParse;
            // CELL_TAG keeps the given reason.
            var state = CellState.Disabled.ToString();
            await _database.From<T_WH_CELL>().Where(c => id.Contains(c.CELL_ID) && c.CELL_TYPE == CellType).Update(c => new T_WH_CELL { RUN_STATUS = state, CELL_TAG = celltag });
        }

        public async System.Threading.Tasks.Task EnableCell(params int[] id)
        {
            if (id == null || id.Length == 0) return;
            var state = CellState.Enabled.ToString();
            // Clears the tag that DisableCell set. FreeCell only picks cells whose RUN_STATUS is
            // exactly 'Enabled', which is the name of CellState.Enabled.
            await _database.From<T_WH_CELL>().Where(c => id.Contains(c.CELL_ID) && c.CELL_TYPE == CellType).Update(c => new T_WH_CELL { RUN_STATUS = state, CELL_TAG = null });
        }

        /// <summary>
        /// 起点设备经入库路径可达的空闲储位，按路径顺序、由远及近、排、列、层排列
        /// </summary>
        public async Task<IEnumerable<Cell>> GetFreeCell(string startDevice, int? spec, string pallet, int? goodsid) =>
            (await _database.SqlQuery<T_WH_CELL>(FreeCell.Replace("SELECT c.* FROM T_WH_CELL c", @"SELECT c.* FROM T_WH_CELL c
JOIN T_WH_PATH p ON p.PATH_TYPE = 'Infeed' AND p.CELL_LANEWAY = c.CELL_LANEWAY AND COALESCE(p.PATH_STATUS, 'Enabled') = 'Enabled'
JOIN T_WH_CELL s ON s.CELL_ID = p.START_ID AND s.CELL_CODE = @device AND s.WAREHOUSE_ID = c.WAREHOUSE_ID")
                + " ORDER BY p.PATH_ORDER, c.CELL_DEEP DESC, c.CELL_ROW, c.CELL_COLUMN, c.CELL_TIER",
                new Dictionary<string, object> { ["@pallet"] = pallet, ["@spec"] = spec, ["@goods"] = goodsid, ["@device"] = startDevice })).Select(ToCell);

        /// <summary>
        /// The area's buffer row; GetCacheByCode reaches it from an area code.
        /// </summary>
        public async Task<Station> GetCacheByArea(int areaid) =>
            ToStation(await _database.From<T_WH_CELL>().Where(c => c.AREA_ID == areaid && c.CELL_TYPE == CacheType).Single());

        /// <summary>
        /// Only paths whose status is Enabled or unset are considered.
        /// </summary>
        public Task<Station> GetOutStationByCell(int cellid, int areaid) => OutStation(cellid, areaid, true);

        /// <summary>
        /// Path status is ignored, so a disabled outfeed path can still supply the station.
        /// </summary>
        public Task<Station> GetOutStationByCellIgnorePath(int cellid, int areaid) => OutStation(cellid, areaid, false);

        public async Task<Warehouse> GetWarehouse(int id)
        {
            var warehouse = await _database.From<T_WH_WAREHOUSE>().Where(w => w.WAREHOUSE_ID == id).Single();
            // An unknown id yields null rather than an empty Warehouse.
            return warehouse == null ? null : new Warehouse { Id = warehouse.WAREHOUSE_ID, Code = warehouse.WAREHOUSE_CODE, Name = warehouse.WAREHOUSE_NAME };
        }

        /// <summary>
        /// 未给出状态时只改模式
        /// </summary>
        public async System.Threading.Tasks.Task SetEmergency(string stationCode, string stationModel, string stationStatus)
        {
            // One timestamp is taken for the update.
            var now = DateTime.Now;
            var schema = _database.From<T_WH_EMERGENCY>().Where(e => e.STATION_CODE == stationCode);
            // Only a null status leaves STATION_STATUS untouched; an empty string would overwrite
            // it. An unknown station code matches no row, and none is created.
            if (stationStatus == null)
                await schema.Update(e => new T_WH_EMERGENCY { STATION_MODEL = stationModel, UPDATE_TIME = now });
            else
                await schema.Update(e => new T_WH_EMERGENCY { STATION_MODEL = stationModel, STATION_STATUS = stationStatus, UPDATE_TIME = now });
        }

        /// <summary>
        /// Null when the station has no emergency row.
        /// </summary>
        public async Task<string> GetStationModel(string stationCode) =>
            (await _database.From<T_WH_EMERGENCY>().Where(e => e.STATION_CODE == stationCode).Single())?.STATION_MODEL;

        /// <summary>
        /// Writes the raw state string. ToCell treats only 'Empty' as empty, and FreeCell likewise
        /// requires 'Empty'.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateCell(int id, string cellState) =>
            await _database.From<T_WH_CELL>().Where(c => c.CELL_ID == id && c.CELL_TYPE == CellType).Update(c => new T_WH_CELL { CELL_STATUS = cellState });

        /// <summary>
        /// 起点站台的输送路径中第一个接受该托盘类型的终点站台；托盘类型可以更长（如条码前五位），
        /// 以站台可用的某一类型开头即可。areaid 已废弃
        /// </summary>
        public async Task<Station> GetBypassStationByCell(int cellid, int areaid, string palletType) =>
            (await _database.SqlQuery<T_WH_CELL>(@"SELECT e.* FROM T_WH_PATH p JOIN T_WH_CELL e ON e.CELL_ID = p.END_ID
WHERE p.PATH_TYPE = 'Bypass' AND p.START_ID = @cell AND COALESCE(p.PATH_STATUS, 'Enabled') = 'Enabled'
ORDER BY p.PATH_ORDER", new Dictionary<string, object> { ["@cell"] = cellid }))
                .Select(ToStation).FirstOrDefault(e => e.Pallet == null || e.Pallet.Any(p => palletType?.StartsWith(p) == true));

        public async Task<Station> GetCacheByCode(string areaCode)
        {
            // An unknown area code yields null without running the second query.
            var area = await _database.From<T_WH_AREA>().Where(a => a.AREA_CODE == areaCode).Single();
            return area == null ? null : await GetCacheByArea(area.AREA_ID);
        }

        /// <summary>
        /// First PassMove path from the device by PATH_ORDER, returned as the end cell's device
        /// code. No path status filter applies here.
        /// </summary>
        public async Task<string> GetPassMoveEndDevice(string device) =>
            (await _database.SqlQuery<T_WH_CELL>(@"SELECT e.* FROM T_WH_PATH p JOIN T_WH_CELL s ON s.CELL_ID = p.START_ID JOIN T_WH_CELL e ON e.CELL_ID = p.END_ID
WHERE p.PATH_TYPE = 'PassMove' AND s.CELL_CODE = @device ORDER BY p.PATH_ORDER", new Dictionary<string, object> { ["@device"] = device })).FirstOrDefault()?.CELL_CODE;

        /// <summary>
        /// 储位所在巷道经出库路径到达该区域的站台，按路径顺序取第一个；enabled 为真时只走未故障的路径
        /// </summary>
        private async Task<Station> OutStation(int cellid, int areaid, bool enabled) =>
            ToStation((await _database.SqlQuery<T_WH_CELL>(@"SELECT e.* FROM T_WH_CELL c
JOIN T_WH_PATH p ON p.PATH_TYPE = 'Outfeed' AND p.CELL_LANEWAY = c.CELL_LANEWAY
JOIN T_WH_CELL e ON e.CELL_ID = p.END_ID
WHERE c.CELL_ID = @cell AND e.AREA_ID = @area AND (@enabled = 0 OR COALESCE(p.PATH_STATUS, 'Enabled') = 'Enabled')
ORDER BY p.PATH_ORDER", new Dictionary<string, object> { ["@cell"] = cellid, ["@area"] = areaid, ["@enabled"] = enabled })).FirstOrDefault());

        /// <summary>
        /// 双深位同位置的另一储位：step 为 +1 取更远的（内侧），-1 取更近的（外侧）
        /// </summary>
        private async Task<Cell> Neighbour(int id, int step)
        {
            // Only storage cells have neighbours, so a station id finds no row here.
            var cell = await _database.From<T_WH_CELL>().Where(c => c.CELL_ID == id && c.CELL_TYPE == CellType).Single();
            // A missing row or a row without CELL_DEEP yields null.
            if (cell?.CELL_DEEP == null) return null;
            // Deep 1 with step +1 looks for deep 2 at the same position. Deep 1 with step -1 looks
            // for deep 0, and the result is null when no row has that depth.
            var deep = cell.CELL_DEEP + step;
            return ToCell(await _database.From<T_WH_CELL>().Where(c => c.CELL_TYPE == CellType && c.WAREHOUSE_ID == cell.WAREHOUSE_ID && c.CELL_LANEWAY == cell.CELL_LANEWAY
                && c.CELL_ROW == cell.CELL_ROW && c.CELL_COLUMN == cell.CELL_COLUMN && c.CELL_TIER == cell.CELL_TIER && c.CELL_DEEP == deep).Single());
        }

        /// <summary>
        /// 站台按库房查找；库房为 0（请求未给出，如WCS的空托盘、回失请求）时不限库房，设备号本身唯一
        /// </summary>
        private static ISchema<T_WH_CELL> InWarehouse(ISchema<T_WH_CELL> schema, int warehouse) =>
            warehouse == 0 ? schema : schema.Where(c => c.WAREHOUSE_ID == warehouse);

        /// <summary>
        /// Turns a comma list into trimmed, non-empty entries, so 'A1, B2,,' gives A1 and B2. Null
        /// or empty input gives null, which GetBypassStationByCell treats as accepting any pallet.
        /// </summary>
        private static IEnumerable<string> Pallets(string pallet) =>
            string.IsNullOrEmpty(pallet) ? null : pallet.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>
        /// 锁定的启用储位为 Selected
        /// </summary>
        private static Cell ToCell(T_WH_CELL cell)
        {
            if (cell == null) return null;
            // A missing or unparseable RUN_STATUS counts as Enabled.
            var state = Enum.TryParse<CellState>(cell.RUN_STATUS, out var run) ? run : CellState.Enabled;
            // CELL_FLAG false overrides the run status; FreeCell's COALESCE(CELL_FLAG, 1) = 1
            // rejects the same cells.
            if (cell.CELL_FLAG == false) state = CellState.Disabled;
            // Selected only replaces Enabled, so a locked disabled cell still reads as Disabled.
            if (state == CellState.Enabled && cell.LOCK_STATUS == "1") state = CellState.Selected;
            return new Cell
            {
                Id = cell.CELL_ID,
                Warehouse = cell.WAREHOUSE_ID,
                Area = cell.AREA_ID,
                Name = cell.CELL_NAME,
                Device = cell.CELL_CODE,
                Laneway = cell.CELL_LANEWAY ?? 0,
                Spec = cell.CELL_SPEC,
                Pallet = Pallets(cell.CELL_PALLET),
                Row = cell.CELL_ROW ?? 0,
                Column = cell.CELL_COLUMN ?? 0,
                Tier = cell.CELL_TIER ?? 0,
                Deep = cell.CELL_DEEP ?? 0,
                State = state,
                IsEmpty = cell.CELL_STATUS == "Empty",
            };
        }

        /// <summary>
        /// AllowIn and AllowOut are false when their columns are null. Stations carry no lock or
        /// run state, only their path-related attributes.
        /// </summary>
        private static Station ToStation(T_WH_CELL cell) => cell == null ? null : new Station
        {
            Id = cell.CELL_ID,
            Warehouse = cell.WAREHOUSE_ID,
            Area = cell.AREA_ID,
            Name = cell.CELL_NAME,
            Device = cell.CELL_CODE,
            AllowIn = cell.CELL_IN == true,
            AllowOut = cell.CELL_OUT == true,
            Spec = cell.CELL_SPEC,
            Pallet = Pallets(cell.CELL_PALLET),
            Group = cell.CELL_GROUP,
        };
    }
}
