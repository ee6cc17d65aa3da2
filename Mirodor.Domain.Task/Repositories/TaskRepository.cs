/*
 * Reads and writes task rows in T_MANAGE_MAIN and maps them to the domain task model, with a few
 * lookups into the storage, area, IO control, goods and storage list view tables. Queries are
 * built either with the injected database's fluent schema (From, Where, OrderBy, then Select,
 * Single, Update or Delete) or as raw SQL with named parameters passed in a dictionary. Each row
 * read becomes a domain object through ToTask or ToLine, which turn nullable columns into
 * defaults. The cached Report and Waiting strings are the enum names as stored in the type and
 * status columns. HasTask, GetTaskByBarcode and SetErrorStatus skip Report rows, so inventory
 * records do not count as movement tasks there.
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
    /// 任务仓储（T_MANAGE_MAIN）。盘点记录（Report）不是搬运任务，不算托盘的在执行任务。
    /// </summary>
    public sealed class TaskRepository : ITaskRepository
    {
        /// <summary>
        /// Stored name of the Report type, compared with MANAGE_TYPE to leave inventory records out
        /// of movement-task checks.
        /// </summary>
        private static readonly string Report = TaskType.Report.ToString();
        /// <summary>
        /// Status that CreateTask writes when the task carries none, and the filter
        /// GetCancelFollows and GetRepairFollowed use for tasks still waiting.
        /// </summary>
        private static readonly string Waiting = TaskState.Waiting.ToString();

        /// <summary>
        /// Shared by every query; each method builds its own query from it, so no query state is
        /// kept between calls.
        /// </summary>
        private readonly IDefaultDb _database;

        public TaskRepository(IDefaultDb database)
        {
            _database = database;
        }

        /// <summary>
        /// 起点或终点上是否有任务；为空的一方不限
        /// </summary>
        public async Task<bool> HasTask(int? original, int? destination)
        {
            // Starts from every non-Report task, then narrows by each end that was given; with
            // both ends null the answer is whether any movement task exists at all.
            var schema = _database.From<T_MANAGE_MAIN>().Where(m => m.MANAGE_TYPE != Report);
            // With both ends given the filters combine as AND: original 12 and destination 30
            // match only a task running from 12 to 30, not one that merely touches either cell.
            if (original != null) schema = schema.Where(m => m.START_CELL_ID == original);
            if (destination != null) schema = schema.Where(m => m.END_CELL_ID == destination);
            // All matching rows are loaded, and Any then tests the list in memory.
            return (await schema.Select()).Any();
        }

        /// <summary>
        /// 托盘是否有任务；给出分组时只看起点（终点）站台属于该分组的任务
        /// </summary>
        public async Task<bool> HasTask(String barcode, String originalGroup = default, String destinationGroup = default) =>
            (await _database.SqlQuery<T_MANAGE_MAIN>(@"SELECT m.* FROM T_MANAGE_MAIN m
LEFT JOIN T_WH_CELL s ON s.CELL_ID = m.START_CELL_ID LEFT JOIN T_WH_CELL e ON e.CELL_ID = m.END_CELL_ID
WHERE m.STOCK_BARCODE = @barcode AND m.MANAGE_TYPE <> @report AND (@original IS NULL OR s.CELL_GROUP = @original) AND (@destination IS NULL OR e.CELL_GROUP = @destination)",
                new Dictionary<string, object> { ["@barcode"] = barcode, ["@report"] = Report, ["@original"] = originalGroup, ["@destination"] = destinationGroup })).Any();

        /// <summary>
        /// If Single yields no row, ToTask passes the null through, so callers must check the
        /// result.
        /// </summary>
        public async Task<Models.Task> GetTask(int id) =>
            ToTask(await _database.From<T_MANAGE_MAIN>().Where(m => m.MANAGE_ID == id).Single());

        /// <summary>
        /// 以该储位为起点或终点的任务
        /// </summary>
        public async Task<Models.Task> GetTask(Cell cell) =>
            ToTask(await _database.From<T_MANAGE_MAIN>().Where(m => m.START_CELL_ID == cell.Id || m.END_CELL_ID == cell.Id).OrderBy(m => m.MANAGE_ID).Single());

        /// <summary>
        /// Successors chained on this task through MANAGE_PREVIOUS, in ascending id order; unlike
        /// GetCancelFollows, every status is included.
        /// </summary>
        public async Task<IEnumerable<Models.Task>> GetFollows(int id) =>
            (await _database.From<T_MANAGE_MAIN>().Where(m => m.MANAGE_PREVIOUS == id).OrderBy(m => m.MANAGE_ID).Select()).Select(ToTask);

        /// <summary>
        /// Inserts one row and returns Insert's result cast to int. Type is stored by its enum name
        /// so that Enum.TryParse in ToTask can read it back. A null ManageStatus falls back to
        /// Waiting, and an unset Timestamp is stamped with the local DateTime.Now.
        /// </summary>
        public async Task<int> CreateTask(Models.Task task) =>
            (int)await _database.Insert(new T_MANAGE_MAIN
            {
                MANAGE_TYPE = task.Type.ToString(),
                MANAGE_STATUS = task.ManageStatus ?? Waiting,
                WAREHOUSE_ID = task.Warehouse,
                STOCK_BARCODE = task.Barcode,
                START_CELL_ID = task.Original,
                END_CELL_ID = task.Destination,
                TRANSIT_PLACE = task.TransitPlace,
                MANAGE_SPEC = task.Spec,
                MANAGE_PRIORITY = task.Priority,
                MANAGE_PREVIOUS = task.Previous,
                MANAGE_OPERATOR = task.Operator,
                MANAGE_MANUAL = task.Manual,
                MANAGE_TAG = task.Tag,
                REQUEST_NO = task.RequestNo,
                GOODS_ID = task.Material,
                MANAGE_PARAMETERS = task.Parameters,
                GOODS_QC_STATE = task.Qc,
                BEGIN_TIME = task.Timestamp == default ? DateTime.Now : task.Timestamp,
            });

        /// <summary>
        /// Deletes only this row. Tasks that name it as MANAGE_PREVIOUS stay, and GetRepairFollowed
        /// later finds the waiting ones unless UpdatePrevious re-points them first.
        /// </summary>
        public async System.Threading.Tasks.Task DeleteTask(int id) =>
            await _database.From<T_MANAGE_MAIN>().Where(m => m.MANAGE_ID == id).Delete();

        /// <summary>
        /// 把以 old 为前序的任务改为以 @new 为前序
        /// </summary>
        public async System.Threading.Tasks.Task UpdatePrevious(int old, int @new) =>
            await _database.From<T_MANAGE_MAIN>().Where(m => m.MANAGE_PREVIOUS == old).Update(m => new T_MANAGE_MAIN { MANAGE_PREVIOUS = @new });

        public async System.Threading.Tasks.Task UpdateStatus(int id, TaskState state, String message = default)
        {
            // The state is turned into its stored name first, the same form in which Waiting and
            // Report are compared elsewhere.
            var status = state.ToString();
            // Leaving message out writes null into MANAGE_REMARK, which erases any earlier remark.
            await _database.From<T_MANAGE_MAIN>().Where(m => m.MANAGE_ID == id).Update(m => new T_MANAGE_MAIN { MANAGE_STATUS = status, MANAGE_REMARK = message });
        }

        /// <summary>
        /// Counts every task type, Report included, that shares the request number.
        /// </summary>
        public async Task<bool> HasTaskByRequestno(string requestno) =>
            (await _database.From<T_MANAGE_MAIN>().Where(m => m.REQUEST_NO == requestno).Select()).Any();

        /// <summary>
        /// Orders by id before Single, the same pattern GetTask(Cell) uses; a missing row comes
        /// back as null.
        /// </summary>
        public async Task<Models.Task> GetTaskByBarcode(string barcode) =>
            ToTask(await _database.From<T_MANAGE_MAIN>().Where(m => m.STOCK_BARCODE == barcode && m.MANAGE_TYPE != Report).OrderBy(m => m.MANAGE_ID).Single());

        /// <summary>
        /// Only TRANSIT_PLACE is written; the other columns of the row keep their values.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateTransitPlace(int id, int transitPlace) =>
            await _database.From<T_MANAGE_MAIN>().Where(m => m.MANAGE_ID == id).Update(m => new T_MANAGE_MAIN { TRANSIT_PLACE = transitPlace });

        /// <summary>
        /// 线体（区域代号）对应的出库区域，未知为 0
        /// </summary>
        public async Task<int> GetOutAreaFromItem(string itemCode, string lineCode) =>
            (await _database.From<T_WH_AREA>().Where(a => a.AREA_CODE == lineCode).Single())?.AREA_ID ?? 0;

        /// <summary>
        /// 托盘申请入库时登记的附加信息（JSON），没有为空
        /// </summary>
        public async Task<string> GetBypassTag(string barcode) =>
            (await _database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == barcode).Single())?.STORAGE_TAG;

        /// <summary>
        /// True once any T_IO_CONTROL row references the task. This is the same test
        /// GetRepairFollowed applies in SQL.
        /// </summary>
        public async Task<bool> HasOutput(int task) =>
            (await _database.From<T_IO_CONTROL>().Where(c => c.MANAGE_ID == task).Select()).Any();

        public async System.Threading.Tasks.Task SetPriority(int id, int priority) =>
            await _database.From<T_MANAGE_MAIN>().Where(m => m.MANAGE_ID == id).Update(m => new T_MANAGE_MAIN { MANAGE_PRIORITY = priority });

        /// <summary>
        /// The pallet's storage lines from the V_STORAGE_LIST view in line-id order, each aged
        /// against the current time by ToLine.
        /// </summary>
        public async Task<IEnumerable<StockLine>> GetLines(string barcode) =>
            (await _database.From<V_STORAGE_LIST>().Where(l => l.STOCK_BARCODE == barcode).OrderBy(l => l.STORAGE_LIST_ID).Select()).Select(ToLine);

        /// <summary>
        /// Unlike UpdateStatus, the status arrives as a raw string, and every non-Report task of
        /// the barcode is updated rather than a single id.
        /// </summary>
        public async System.Threading.Tasks.Task SetErrorStatus(string barcode, string status, string message) =>
            await _database.From<T_MANAGE_MAIN>().Where(m => m.STOCK_BARCODE == barcode && m.MANAGE_TYPE != Report).Update(m => new T_MANAGE_MAIN { MANAGE_STATUS = status, MANAGE_REMARK = message });

        /// <summary>
        /// Same mapping as GetLines but selected by work-order number, so lines of several pallets
        /// can come back together.
        /// </summary>
        public async Task<IEnumerable<StockLine>> GetStorageLinesForOrderNo(string orderNo) =>
            (await _database.From<V_STORAGE_LIST>().Where(l => l.WORKORDER_NO == orderNo).OrderBy(l => l.STORAGE_LIST_ID).Select()).Select(ToLine);

        /// <summary>
        /// 申请编号的全部任务；没有时为空
        /// </summary>
        public async Task<IEnumerable<Models.Task>> GetTaskByRequestNo(string requestNo)
        {
            // Materialised with ToList so that Count can be checked without running the query a
            // second time.
            var tasks = (await _database.From<T_MANAGE_MAIN>().Where(m => m.REQUEST_NO == requestNo).OrderBy(m => m.MANAGE_ID).Select()).Select(ToTask).ToList();
            // An empty result becomes null, not an empty list, so callers test for null.
            return tasks.Count == 0 ? null : tasks;
        }

        /// <summary>
        /// 送往该设备的托盘出库任务数
        /// </summary>
        public async Task<int> GetPalletOutManageCount(string device) =>
            (await _database.SqlQuery<T_MANAGE_MAIN>(@"SELECT m.* FROM T_MANAGE_MAIN m JOIN T_WH_CELL e ON e.CELL_ID = m.END_CELL_ID
WHERE m.MANAGE_TYPE = @type AND e.CELL_CODE = @device", new Dictionary<string, object> { ["@type"] = TaskType.PalletOut.ToString(), ["@device"] = device })).Count();

        /// <summary>
        /// 是否有该物料的空托盘正从入库接驳设备搬运回来
        /// </summary>
        public async Task<bool> HasMovePalletFromLaXian(string device, int goodsId) =>
            (await _database.SqlQuery<T_MANAGE_MAIN>(@"SELECT m.* FROM T_MANAGE_MAIN m JOIN T_WH_CELL s ON s.CELL_ID = m.START_CELL_ID
WHERE s.CELL_CODE = @device AND (m.GOODS_ID = @goods OR EXISTS (SELECT 1 FROM T_STORAGE_MAIN sm JOIN T_STORAGE_LIST sl ON sl.STORAGE_ID = sm.STORAGE_ID
    WHERE sm.STOCK_BARCODE = m.STOCK_BARCODE AND sl.GOODS_ID = @goods))", new Dictionary<string, object> { ["@device"] = device, ["@goods"] = goodsId })).Any();

        /// <summary>
        /// 以该任务为前序、尚在等待的任务
        /// </summary>
        public async Task<IEnumerable<Models.Task>> GetCancelFollows(int id) =>
            (await _database.From<T_MANAGE_MAIN>().Where(m => m.MANAGE_PREVIOUS == id && m.MANAGE_STATUS == Waiting).OrderBy(m => m.MANAGE_ID).Select()).Select(ToTask);

        /// <summary>
        /// 前序任务已不存在、仍在等待且尚未下发WCS的后续任务
        /// </summary>
        public async Task<IEnumerable<Models.Task>> GetRepairFollowed() =>
            (await _database.SqlQuery<T_MANAGE_MAIN>(@"SELECT m.* FROM T_MANAGE_MAIN m
WHERE m.MANAGE_PREVIOUS IS NOT NULL AND m.MANAGE_STATUS = @waiting
  AND NOT EXISTS (SELECT 1 FROM T_MANAGE_MAIN p WHERE p.MANAGE_ID = m.MANAGE_PREVIOUS)
  AND NOT EXISTS (SELECT 1 FROM T_IO_CONTROL c WHERE c.MANAGE_ID = m.MANAGE_ID)
ORDER BY m.MANAGE_ID", new Dictionary<string, object> { ["@waiting"] = Waiting })).Select(ToTask);

        /// <summary>
        /// Rewrites the barcode on every task row holding the old value, Report rows included, so
        /// later barcode lookups find those rows under the new one.
        /// </summary>
        public async System.Threading.Tasks.Task ReSetStockBarcode(string originalStockBarcode, string newStockBarcode) =>
            await _database.From<T_MANAGE_MAIN>().Where(m => m.STOCK_BARCODE == originalStockBarcode).Update(m => new T_MANAGE_MAIN { STOCK_BARCODE = newStockBarcode });

        /// <summary>
        /// 是否有AGV申请入库（申请区域 300000）的托盘
        /// </summary>
        public async Task<bool> HasAGVInput() =>
            (await _database.From<T_STORAGE_MAIN>().Where(s => s.APPLYIN_AREA == 300000).Select()).Any();

        /// <summary>
        /// Barcode of the storage record on that station cell after ordering by storage id; null
        /// when Single yields nothing.
        /// </summary>
        public async Task<string> GetStockbarcode(int station) =>
            (await _database.From<T_STORAGE_MAIN>().Where(s => s.CELL_ID == station).OrderBy(s => s.STORAGE_ID).Single())?.STOCK_BARCODE;

        /// <summary>
        /// Clears APPLYIN_AREA on exactly the rows HasAGVInput tests for, so HasAGVInput turns
        /// false until a record is given that area again.
        /// </summary>
        public async System.Threading.Tasks.Task RemoveAGVInput() =>
            await _database.From<T_STORAGE_MAIN>().Where(s => s.APPLYIN_AREA == 300000).Update(s => new T_STORAGE_MAIN { APPLYIN_AREA = null });

        /// <summary>
        /// 是否空托盘物料：物料代码即某站台或储位可用的托盘类型
        /// </summary>
        public async Task<bool> IsPallet(int goodsid) =>
            (await _database.SqlQuery<T_GOODS_MAIN>(@"SELECT g.* FROM T_GOODS_MAIN g
WHERE g.GOODS_ID = @goods AND EXISTS (SELECT 1 FROM T_WH_CELL c WHERE FIND_IN_SET(g.GOODS_CODE, c.CELL_PALLET) > 0)", new Dictionary<string, object> { ["@goods"] = goodsid })).Any();

        /// <summary>
        /// A null row maps to null, and an unparseable MANAGE_TYPE falls back to TaskType's default
        /// member. Nullable cell, warehouse and operator ids become 0, so a task with no
        /// END_CELL_ID reads back with Destination 0 rather than null. Previous keeps its null, and
        /// the SQL in GetRepairFollowed relies on that with IS NOT NULL.
        /// </summary>
        private static Models.Task ToTask(T_MANAGE_MAIN task) => task == null ? null : new Models.Task
        {
            Id = task.MANAGE_ID,
            Type = Enum.TryParse<TaskType>(task.MANAGE_TYPE, out var type) ? type : default,
            Warehouse = task.WAREHOUSE_ID ?? 0,
            Barcode = task.STOCK_BARCODE,
            Spec = task.MANAGE_SPEC,
            Original = task.START_CELL_ID ?? 0,
            Destination = task.END_CELL_ID ?? 0,
            TransitPlace = task.TRANSIT_PLACE ?? 0,
            Priority = task.MANAGE_PRIORITY,
            Operator = task.MANAGE_OPERATOR ?? 0,
            Manual = task.MANAGE_MANUAL ?? false,
            Tag = task.MANAGE_TAG,
            Previous = task.MANAGE_PREVIOUS,
            ManageStatus = task.MANAGE_STATUS,
            RequestNo = task.REQUEST_NO,
            Material = task.GOODS_ID,
            Parameters = task.MANAGE_PARAMETERS,
            Qc = task.GOODS_QC_STATE,
            Timestamp = task.BEGIN_TIME ?? default,
        };

        /// <summary>
        /// Ages are whole days measured from local now. An inbound time 2.5 days ago gives an
        /// InventoryAge of 2, because TimeSpan.Days truncates. A missing inbound time gives 0,
        /// while a missing manufacture date leaves MaterialAge null.
        /// </summary>
        private static StockLine ToLine(V_STORAGE_LIST line) => new StockLine
        {
            Id = line.STORAGE_LIST_ID,
            Material = line.GOODS_ID,
            Quantity = line.QTY,
            InboundTime = line.INBOUND_TIME ?? default,
            InventoryTime = line.INVENTORY_TIME ?? default,
            InventoryAge = line.INBOUND_TIME == null ? 0 : (DateTime.Now - line.INBOUND_TIME.Value).Days,
            MaterialAge = line.GOODS_MFG == null ? null : (DateTime.Now - line.GOODS_MFG.Value).Days,
            Enabled = line.STORAGE_LIST_FLAG,
            Remark = line.STORAGE_LIST_REMARK,
            Order = line.STORAGE_LIST_ORDER,
        };
    }
}
