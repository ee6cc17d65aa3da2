/*
 * Answers read-only queries for warehouses, areas, cells and emergency stations, each as a count
 * and a list over the same table. For areas, cells and stations a private builder turns the
 * optional filters into one query, so a count and its list share identical conditions; warehouses
 * take no filters. Lists apply the caller's sort through the mapper, then an id order, then
 * paging, and finally map the entity rows to view models. The emergency list takes no sort or
 * paging and returns every match.
 */
using AutoMapper;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Application.Query.ViewModels;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Application.Query.Implements
{
    /// <summary>
    /// 仓库、库区、货位、急停站台查询服务实现
    /// </summary>
    public sealed class WarehouseService : IWarehouseService
    {
        /// <summary>
        /// Mapper
        /// </summary>
        private readonly IMapper _mapper;

        /// <summary>
        /// 数据库
        /// </summary>
        private readonly IDefaultDb _database;

        /// <summary>
        /// 构造
        /// </summary>
        public WarehouseService(IMapper mapper, IDefaultDb database)
        {
            _mapper = mapper;
            _database = database;
        }

        #region 仓库
        public async Task<int> GetWarehouseCount()
        {
            // Counts in the database through one aggregate row over WAREHOUSE_ID, so no warehouse
            // rows are loaded.
            var count = await _database.From<T_WH_WAREHOUSE>().Single(w => new { Count = Function.Count(w.WAREHOUSE_ID) });
            return count.Count;
        }

        public async Task<IEnumerable<Warehouse>> GetWarehouseList(string sort, int? offset, int? limit)
        {
            // The id order comes after the caller's sort, so rows tied on the sort keys still come
            // out in id order, and Page then cuts this ordered result.
            var entities = await _database.From<T_WH_WAREHOUSE>()
                .Sort<T_WH_WAREHOUSE, Warehouse>(sort, _mapper)
                .OrderBy(w => w.WAREHOUSE_ID)
                .Page(offset, limit)
                .Select();
            return _mapper.Map<IEnumerable<Warehouse>>(entities);
        }
        #endregion

        #region 库区
        public async Task<int> GetAreaCount(int[] id, int? warehouse)
        {
            // Uses the same schema builder as GetAreaList, so the total matches the filtered list
            // before paging.
            var count = await GetAreaSchema(id, warehouse).Single(a => new { Count = Function.Count(a.AREA_ID) });
            return count.Count;
        }

        public async Task<IEnumerable<Area>> GetAreaList(int[] id, int? warehouse, string sort, int? offset, int? limit)
        {
            var entities = await GetAreaSchema(id, warehouse)
                .Sort<T_WH_AREA, Area>(sort, _mapper)
                .OrderBy(a => a.AREA_ID)
                .Page(offset, limit)
                .Select();
            return _mapper.Map<IEnumerable<Area>>(entities);
        }

        /// <summary>
        /// Starts from all areas and adds one Where for each given filter: a null argument adds
        /// none, filters combine with AND, and a non-null empty id array matches no area. Example:
        /// id [3, 5] with warehouse 1 keeps only areas 3 and 5 whose WAREHOUSE_ID is 1.
        /// </summary>
        private ISchema<T_WH_AREA> GetAreaSchema(int[] id, int? warehouse)
        {
            var schema = _database.From<T_WH_AREA>();

            if (id is not null) schema = schema.Where(a => id.Contains(a.AREA_ID));
            if (warehouse.HasValue) schema = schema.Where(a => a.WAREHOUSE_ID == warehouse.Value);

            return schema;
        }
        #endregion

        #region 货位
        public async Task<int> GetCellCount(int[] area, string type, bool? @in, bool? @out, string name, string state, string? laneway, string? cellTag)
        {
            // Takes the same filter arguments as GetCellList without sort and paging, so both see
            // the same rows.
            var count = await GetCellSchema(area, type, @in, @out, name, state, laneway, cellTag).Single(c => new { Count = Function.Count(c.CELL_ID) });
            return count.Count;
        }

        public async Task<IEnumerable<Cell>> GetCellList(int[] area, string type, bool? @in, bool? @out, string name, string state, string sort, int? offset, int? limit, string? laneway, string? cellTag)
        {
            // The caller's sort comes first, then CELL_ID, and Page applies offset and limit to
            // that order.
            var entities = await GetCellSchema(area, type, @in, @out, name, state, laneway, cellTag)
                .Sort<T_WH_CELL, Cell>(sort, _mapper)
                .OrderBy(c => c.CELL_ID)
                .Page(offset, limit)
                .Select();
            return _mapper.Map<IEnumerable<Cell>>(entities);
        }

        /// <summary>
        /// Each non-null argument adds one Where, combined with AND; name matches as a substring of
        /// CELL_NAME, while type, state and cellTag must match exactly.
        /// </summary>
        private ISchema<T_WH_CELL> GetCellSchema(int[] area, string type, bool? @in, bool? @out, string name, string state, string? laneway, string? cellTag)
        {
            var schema = _database.From<T_WH_CELL>();

            if (area is not null) schema = schema.Where(c => area.Contains(c.AREA_ID));
            if (type is not null) schema = schema.Where(c => c.CELL_TYPE == type);
            if (@in.HasValue) schema = schema.Where(c => c.CELL_IN == @in.Value);
            if (@out.HasValue) schema = schema.Where(c => c.CELL_OUT == @out.Value);
            if (name is not null) schema = schema.Where(c => c.CELL_NAME.Contains(name));
            if (state is not null) schema = schema.Where(c => c.RUN_STATUS == state);
            // The laneway text is parsed to an int; if parsing throws, way stays 0 and the filter
            // still compares CELL_LANEWAY with 0 instead of being dropped. Example: "12" filters
            // lane 12, "abc" filters lane 0.
            if (laneway is not null) { var way = 0; try { way = Convert.ToInt32(laneway); } catch { } schema = schema.Where(c => c.CELL_LANEWAY == way); }
            if (cellTag is not null) schema = schema.Where(c => c.CELL_TAG == cellTag);

            return schema;
        }
        #endregion

        #region 急停站台
        public async Task<IEnumerable<EmergencyStation>> GetEmergencyList(string? stationCode, string? stationModel, string? inout)
        {
            // Returns every matching station ordered by EMERGENCY_ID, with no caller sort and no
            // paging.
            var entities = await GetEmergencySchema(stationCode, stationModel, inout).OrderBy(e => e.EMERGENCY_ID).Select();
            return _mapper.Map<IEnumerable<EmergencyStation>>(entities);
        }

        public async Task<int> GetEmergencyCount(string? stationCode, string? stationModel, string? inout)
        {
            var count = await GetEmergencySchema(stationCode, stationModel, inout).Single(e => new { Count = Function.Count(e.EMERGENCY_ID) });
            return count.Count;
        }

        private ISchema<T_WH_EMERGENCY> GetEmergencySchema(string? stationCode, string? stationModel, string? inout)
        {
            var schema = _database.From<T_WH_EMERGENCY>();

            // stationCode is a substring match on STATION_CODE, while model and in/out codes must
            // match exactly.
            if (stationCode is not null) schema = schema.Where(e => e.STATION_CODE.Contains(stationCode));
            if (stationModel is not null) schema = schema.Where(e => e.STATION_MODEL == stationModel);
            if (inout is not null) schema = schema.Where(e => e.STATION_INOUT == inout);

            return schema;
        }
        #endregion
    }
}
