/*
 * Reads and writes pallet stock, movement records, interface records and error feedback through
 * IDefaultDb. A pallet's header row is found by its barcode, and its lines by the header's
 * STORAGE_ID. Most stock methods start from GetStorage, so for a barcode with no header the
 * readers give null or an empty list. AddLines and ReplaceLines need the header to exist already.
 * CreateStorage either inserts a header with its lines or rewrites a registered one. Record copies
 * the given lines into the record tables and takes its request number from the tag or else from
 * the stock. GetLinesNum, ChooseStorageCell and SetEnabled send raw SQL with named parameters; the
 * other methods use the query builder.
 */
using Mirodor.Domain.Stock.Models;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Newtonsoft.Json.Linq;

namespace Mirodor.Domain.Stock.Repositories
{
    /// <summary>
    /// 库存仓储，基于默认数据库
    /// </summary>
    public sealed class StockRepository : IStockRepository
    {
        /// <summary>
        /// The repository's only state; nothing is cached, so every read goes to the database.
        /// </summary>
        private readonly IDefaultDb _database;

        public StockRepository(IDefaultDb database)
        {
            _database = database;
        }

        /// <summary>
        /// Looks the header up by STOCK_BARCODE; a barcode with no stock gives null, which most
        /// callers here guard with ?. or a null test.
        /// </summary>
        private Task<T_STORAGE_MAIN> GetStorage(string barcode) =>
            _database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == barcode).Single();

        public async Task<bool> HasStorage(string barcode) => await GetStorage(barcode) != null;

        /// <summary>
        /// Null both when there is no stock and when the header has no CELL_ID, as for a pallet
        /// that is only registered.
        /// </summary>
        public async Task<int?> GetCell(string barcode) => (await GetStorage(barcode))?.CELL_ID;

        /// <summary>
        /// Reverse lookup from a cell to its pallet; an empty cell gives null.
        /// </summary>
        public async Task<string> GetBarcode(int cell) =>
            (await _database.From<T_STORAGE_MAIN>().Where(s => s.CELL_ID == cell).Single())?.STOCK_BARCODE;

        public async Task<int?> GetSpec(string barcode) => (await GetStorage(barcode))?.STOCK_SPEC;

        /// <summary>
        /// Takes the first line in STORAGE_LIST_ID order and turns Material 0 back into null, so a
        /// pallet whose first line has no material gives null even if a later line has one.
        /// </summary>
        public async Task<int?> GetMaterial(string barcode) =>
            (await GetLines(barcode)).Select(l => l.Material == 0 ? (int?)null : l.Material).FirstOrDefault();

        /// <summary>
        /// Counts the lines of every header on that cell; an empty cell counts 0.
        /// </summary>
        public async Task<int> GetLinesNum(int cell) =>
            (await _database.SqlQuery<int>(
                "SELECT COUNT(*) FROM T_STORAGE_LIST l JOIN T_STORAGE_MAIN s ON s.STORAGE_ID = l.STORAGE_ID WHERE s.CELL_ID = @cell",
                new Dictionary<string, object> { ["@cell"] = cell })).Single();

        public async Task<IEnumerable<StockLine>> GetLines(string barcode)
        {
            var storage = await GetStorage(barcode);
            // A missing pallet reads as having no lines rather than failing.
            if (storage == null) return Enumerable.Empty<StockLine>();
            // Sorting by STORAGE_LIST_ID keeps the order stable, and GetMaterial's first line is
            // the one with the lowest id.
            var lines = await _database.From<T_STORAGE_LIST>().Where(l => l.STORAGE_ID == storage.STORAGE_ID)
                .OrderBy(l => l.STORAGE_LIST_ID).Select();
            // Null columns become 0 or default here. AddLines maps Material 0 and a default
            // InventoryTime back to null, so they survive a read-then-replace. A null INBOUND_TIME
            // would be written back as the current time, and a null STORAGE_LIST_FLAG as true.
            return lines.Select(l => new StockLine
            {
                Id = l.STORAGE_LIST_ID,
                Material = l.GOODS_ID ?? 0,
                Quantity = l.QTY ?? 0,
                Batch = l.GOODS_BATCH_NO,
                QualityState = l.GOODS_QC_STATE,
                Bill = l.GOODS_BILL_NO,
                Supplier = l.GOODS_SUPPLIER,
                WorkorderNo = l.WORKORDER_NO,
                ManufacturingDate = l.GOODS_MFG,
                Postuser = l.POST_USER,
                InboundTime = l.INBOUND_TIME ?? default,
                InventoryTime = l.INVENTORY_TIME ?? default,
                Enabled = l.STORAGE_LIST_FLAG,
                Remark = l.STORAGE_LIST_REMARK,
                Order = l.STORAGE_LIST_ORDER,
            }).ToList();
        }

        /// <summary>
        /// True only for a T_WH_CELL row of type Cell; stations and unknown ids give false.
        /// </summary>
        public async Task<bool> IsStorageCell(int cell) =>
            await _database.From<T_WH_CELL>().Where(c => c.CELL_ID == cell && c.CELL_TYPE == "Cell").Single() != null;

        /// <summary>
        /// Null when no T_GOODS_MAIN row has that GOODS_CODE.
        /// </summary>
        public async Task<int?> GetMaterialByCode(string code) =>
            (await _database.From<T_GOODS_MAIN>().Where(g => g.GOODS_CODE == code).Single())?.GOODS_ID;

        public async Task CreateStorage(string barcode, int? cell, bool? full, int? applyInArea, string requestNo, string tag, IEnumerable<StockLine> lines)
        {
            var storage = await GetStorage(barcode);
            // Without a header, one is inserted and the lines are appended. Otherwise the existing
            // header is updated and its lines are replaced. In that update CELL_ID is written even
            // when the new cell is null.
            if (storage == null)
            {
                // CREATE_TIME is set only here; the update branch leaves it as it was.
                await _database.Insert(new T_STORAGE_MAIN
                {
                    STOCK_BARCODE = barcode,
                    CELL_ID = cell,
                    STORAGE_FULL = full,
                    APPLYIN_AREA = applyInArea,
                    REQUEST_NO = requestNo,
                    STORAGE_TAG = tag,
                    CREATE_TIME = DateTime.Now,
                });
                // The header has to be inserted first, because AddLines reads it again by barcode
                // to get STORAGE_ID.
                await AddLines(barcode, lines);
            }
            else
            {
                // A registered pallet keeps its request number and tag unless new ones are given.
                await _database.From<T_STORAGE_MAIN>().Where(s => s.STORAGE_ID == storage.STORAGE_ID).Update(s => new T_STORAGE_MAIN
                {
                    CELL_ID = cell,
                    STORAGE_FULL = full ?? s.STORAGE_FULL,
                    APPLYIN_AREA = applyInArea ?? s.APPLYIN_AREA,
                    REQUEST_NO = requestNo ?? s.REQUEST_NO,
                    STORAGE_TAG = tag ?? s.STORAGE_TAG,
                });
                // Replace, not append: lines registered earlier are dropped, and the incoming
                // lines become the pallet's whole content.
                await ReplaceLines(barcode, lines);
            }
        }

        public async Task AddLines(string barcode, IEnumerable<StockLine> lines)
        {
            // Read once for STORAGE_ID; the barcode must already have a header.
            var storage = await GetStorage(barcode);
            // Null lines add nothing; each line is a separate insert, in the order given.
            foreach (var line in lines ?? Enumerable.Empty<StockLine>())
            {
                // Material 0 is stored as null, a default InboundTime as the current time, a
                // default InventoryTime as null, a null Enabled as true, and Remark as its
                // ToString text.
                await _database.Insert(new T_STORAGE_LIST
                {
                    STORAGE_ID = storage.STORAGE_ID,
                    GOODS_ID = line.Material == 0 ? null : line.Material,
                    QTY = line.Quantity,
                    GOODS_BATCH_NO = line.Batch,
                    GOODS_QC_STATE = line.QualityState,
                    GOODS_BILL_NO = line.Bill,
                    GOODS_SUPPLIER = line.Supplier,
                    WORKORDER_NO = line.WorkorderNo,
                    GOODS_MFG = line.ManufacturingDate,
                    POST_USER = line.Postuser,
                    INBOUND_TIME = line.InboundTime == default ? DateTime.Now : line.InboundTime,
                    INVENTORY_TIME = line.InventoryTime == default ? null : line.InventoryTime,
                    STORAGE_LIST_FLAG = line.Enabled ?? true,
                    STORAGE_LIST_REMARK = line.Remark?.ToString(),
                    STORAGE_LIST_ORDER = line.Order,
                });
            }
        }

        public async Task ReplaceLines(string barcode, IEnumerable<StockLine> lines)
        {
            var storage = await GetStorage(barcode);
            // Every line of the header is deleted before the new ones are added. Passing null
            // lines therefore leaves the header with no lines.
            await _database.From<T_STORAGE_LIST>().Where(l => l.STORAGE_ID == storage.STORAGE_ID).Delete();
            await AddLines(barcode, lines);
        }

        public async Task SetQuantity(int line, decimal quantity, DateTime? inventoryTime = null)
        {
            // QTY is always written; a null inventoryTime keeps the stored INVENTORY_TIME. An
            // unknown line id matches no row.
            await _database.From<T_STORAGE_LIST>().Where(l => l.STORAGE_LIST_ID == line)
                .Update(l => new T_STORAGE_LIST { QTY = quantity, INVENTORY_TIME = inventoryTime ?? l.INVENTORY_TIME });
        }

        public async Task DeleteLine(int line)
        {
            await _database.From<T_STORAGE_LIST>().Where(l => l.STORAGE_LIST_ID == line).Delete();
        }

        public async Task MoveStorage(string barcode, int? cell, int? spec = null, bool? full = null)
        {
            // Matches by barcode directly. The cell is always written, so null takes the pallet
            // off its location, while a null spec or full keeps the stored value.
            await _database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == barcode).Update(s => new T_STORAGE_MAIN
            {
                CELL_ID = cell,
                STOCK_SPEC = spec ?? s.STOCK_SPEC,
                STORAGE_FULL = full ?? s.STORAGE_FULL,
            });
        }

        public async Task DeleteStorage(string barcode)
        {
            // A barcode without stock does nothing. Lines are deleted before the header they
            // reference.
            var storage = await GetStorage(barcode);
            if (storage == null) return;
            await _database.From<T_STORAGE_LIST>().Where(l => l.STORAGE_ID == storage.STORAGE_ID).Delete();
            await _database.From<T_STORAGE_MAIN>().Where(s => s.STORAGE_ID == storage.STORAGE_ID).Delete();
        }

        public async Task Record(string transaction, string barcode, int? original, int? destination, int @operator, string tag, DateTime beginTime, DateTime endTime, IEnumerable<StockLine> lines)
        {
            // slTarget, orderInfo and requestNo of a JSON tag are kept in their own columns, where
            // the record queries filter; the request number otherwise comes from the stock.
            JObject tagObj = null;
            // A tag that is not a JSON object is still stored in RECORD_TAG. The parse error is
            // swallowed, and SL_TARGET and ORDER_INFO stay null.
            try { tagObj = string.IsNullOrEmpty(tag) ? null : JObject.Parse(tag); } catch (Newtonsoft.Json.JsonException) { }
            // For a tag {"requestNo":"R1"} the request number is R1. A missing or empty value
            // falls back to the header's REQUEST_NO, which is null when the pallet has no stock.
            var requestNo = tagObj?.SelectToken("requestNo")?.ToString();
            if (string.IsNullOrEmpty(requestNo)) requestNo = (await GetStorage(barcode))?.REQUEST_NO;
            // The value Insert returns, cast to int, becomes every line's RECORD_ID.
            var record = (int)await _database.Insert(new T_RECORD_MAIN
            {
                RECORD_TYPE = transaction,
                STOCK_BARCODE = barcode,
                START_CELL_ID = original,
                END_CELL_ID = destination,
                RECORD_OPERATOR = @operator,
                RECORD_TAG = tag,
                SL_TARGET = tagObj?.SelectToken("slTarget")?.ToString(),
                ORDER_INFO = tagObj?.SelectToken("orderInfo")?.ToString(),
                REQUEST_NO = requestNo,
                BEGIN_TIME = beginTime,
                END_TIME = endTime,
            });
            // Lines are copied as the caller passes them, not read from stock. Their inbound and
            // inventory times, flag and order are not copied.
            foreach (var line in lines ?? Enumerable.Empty<StockLine>())
            {
                await _database.Insert(new T_RECORD_LIST
                {
                    RECORD_ID = record,
                    GOODS_ID = line.Material == 0 ? null : line.Material,
                    QTY = line.Quantity,
                    GOODS_BATCH_NO = line.Batch,
                    GOODS_QC_STATE = line.QualityState,
                    GOODS_BILL_NO = line.Bill,
                    GOODS_SUPPLIER = line.Supplier,
                    WORKORDER_NO = line.WorkorderNo,
                    GOODS_MFG = line.ManufacturingDate,
                    POST_USER = line.Postuser,
                    RECORD_LIST_REMARK = line.Remark?.ToString(),
                });
            }
        }

        public async Task<int?> ChooseStorageCell(int destination, int goodsid, bool bEnable, string materialType, string workOrderNo, string qualityState, string productDate)
        {
            // The destination is an area cache or a station (CELL_ID), or an area: the pallet comes
            // from a storage cell of the same warehouse. Locked and disabled cells, pallets that
            // already have a task and (with bEnable) frozen or failed lines are skipped; empty
            // filters match anything. Oldest inbound first, near cells before far ones.
            var sql = @"SELECT c.CELL_ID FROM T_STORAGE_MAIN s
JOIN T_WH_CELL c ON c.CELL_ID = s.CELL_ID
JOIN T_STORAGE_LIST l ON l.STORAGE_ID = s.STORAGE_ID
LEFT JOIN T_GOODS_MAIN g ON g.GOODS_ID = l.GOODS_ID
WHERE c.CELL_TYPE = 'Cell' AND IFNULL(c.LOCK_STATUS, '0') <> '1' AND IFNULL(c.RUN_STATUS, '') <> 'Disabled' AND IFNULL(c.CELL_FLAG, 1) = 1
  AND c.WAREHOUSE_ID = COALESCE((SELECT d.WAREHOUSE_ID FROM T_WH_CELL d WHERE d.CELL_ID = @destination),
                                (SELECT a.WAREHOUSE_ID FROM T_WH_AREA a WHERE a.AREA_ID = @destination))
  AND s.STOCK_BARCODE NOT IN (SELECT m.STOCK_BARCODE FROM T_MANAGE_MAIN m WHERE m.STOCK_BARCODE IS NOT NULL)
  AND l.GOODS_ID = @goods
  AND (@enable = 0 OR l.STORAGE_LIST_FLAG = 1 OR l.STORAGE_LIST_FLAG IS NULL AND IFNULL(l.GOODS_QC_STATE, 'ok') = 'ok' AND IFNULL(l.OVERDUE_TIME, 0) = 0)
  AND (@materialType = '' OR g.TYPE_ID = @materialType)
  AND (@workOrderNo = '' OR l.WORKORDER_NO = @workOrderNo)
  AND (@qualityState = '' OR l.GOODS_QC_STATE = @qualityState)
  AND (@productDate IS NULL OR DATE(l.GOODS_MFG) = @productDate)
GROUP BY c.CELL_ID, c.CELL_DEEP
ORDER BY MIN(l.INBOUND_TIME), c.CELL_DEEP, c.CELL_ID
LIMIT 1";
            // Null text filters are sent as '' so that the SQL's = '' tests drop them. A
            // productDate that fails to parse, or is null, sends null and switches the date filter
            // off. A parsed value keeps only its day, so a time part does not narrow the match.
            var cells = await _database.SqlQuery<int?>(sql, new Dictionary<string, object>
            {
                ["@destination"] = destination,
                ["@goods"] = goodsid,
                ["@enable"] = bEnable,
                ["@materialType"] = materialType ?? "",
                ["@workOrderNo"] = workOrderNo ?? "",
                ["@qualityState"] = qualityState ?? "",
                ["@productDate"] = DateTime.TryParse(productDate, out var date) ? date.Date : null,
            });
            // LIMIT 1 leaves at most one row; null means that no cell qualifies.
            return cells.FirstOrDefault();
        }

        public async Task<int> SetEnabled(bool enable, int? goods, string batch, DateTime? mfgFrom, DateTime? mfgTo, DateTime? inboundFrom, DateTime? inboundTo, string barcode, string supplier, string[] barcodes)
        {
            // The same filters as the stock list: date ranges include their last day.
            var filter = "WHERE 1 = 1";
            // Add appends a condition together with its parameter, so the WHERE text and the
            // dictionary stay in step. Without any condition the filter stays WHERE 1 = 1 and
            // matches every line.
            var parameters = new Dictionary<string, object> { ["@enable"] = enable };
            void Add(string condition, string name, object value)
            {
                filter += $" AND {condition}";
                parameters[name] = value;
            }
            if (goods != null) Add("l.GOODS_ID = @goods", "@goods", goods);
            if (!string.IsNullOrEmpty(batch)) Add("l.GOODS_BATCH_NO = @batch", "@batch", batch);
            if (mfgFrom != null) Add("l.GOODS_MFG >= @mfgFrom", "@mfgFrom", mfgFrom);
            // The To bounds become midnight of the next day, compared with <. For example, 15:30
            // on day 10 becomes 00:00 on day 11, so all of day 10 is included. The From bounds
            // keep their time.
            if (mfgTo != null) Add("l.GOODS_MFG < @mfgTo", "@mfgTo", mfgTo.Value.Date.AddDays(1));
            if (inboundFrom != null) Add("l.INBOUND_TIME >= @inboundFrom", "@inboundFrom", inboundFrom);
            if (inboundTo != null) Add("l.INBOUND_TIME < @inboundTo", "@inboundTo", inboundTo.Value.Date.AddDays(1));
            if (!string.IsNullOrEmpty(barcode)) Add("s.STOCK_BARCODE = @barcode", "@barcode", barcode);
            if (!string.IsNullOrEmpty(supplier)) Add("l.GOODS_SUPPLIER = @supplier", "@supplier", supplier);
            if (barcodes?.Length > 0)
            {
                // One parameter per barcode: three barcodes give IN (@b0, @b1, @b2).
                var names = barcodes.Select((b, i) => $"@b{i}").ToList();
                filter += $" AND s.STOCK_BARCODE IN ({string.Join(", ", names)})";
                for (var i = 0; i < barcodes.Length; i++) parameters[names[i]] = barcodes[i];
            }
            const string from = "FROM T_STORAGE_LIST l JOIN T_STORAGE_MAIN s ON s.STORAGE_ID = l.STORAGE_ID ";
            // The count is taken before the update, with the same filter and parameters. It counts
            // distinct pallets, not lines, so a pallet with three matching lines counts once.
            var count = (await _database.SqlQuery<int>($"SELECT COUNT(DISTINCT s.STOCK_BARCODE) {from}{filter}", parameters)).Single();
            // Sets the flag on every matched line, including lines that already have that value.
            await _database.Execute($"UPDATE T_STORAGE_LIST l JOIN T_STORAGE_MAIN s ON s.STORAGE_ID = l.STORAGE_ID SET l.STORAGE_LIST_FLAG = @enable {filter}", parameters);
            return count;
        }

        /// <summary>
        /// Matches every line with that batch number on all pallets; a null remark keeps the stored
        /// remark.
        /// </summary>
        public Task<int> SetQualityState(string batch, string qualityState, string remark) =>
            _database.From<T_STORAGE_LIST>().Where(l => l.GOODS_BATCH_NO == batch)
                .Update(l => new T_STORAGE_LIST { GOODS_QC_STATE = qualityState, STORAGE_LIST_REMARK = remark ?? l.STORAGE_LIST_REMARK });

        public async Task AddInterfaceRecord(string direction, string method, string barcode, DateTime startTime, DateTime endTime, string paramIn, string paramOut, string result, DateTime createTime, string requestNo)
        {
            // A default time means none was given. START_TIME and END_TIME then store null, while
            // CREATE_TIME and REQUEST_TIME store the current time. SUCCESS is 1 only for the exact
            // result text "Success".
            await _database.Insert(new T_INTERFACE_RECORD
            {
                DIRECTION = direction,
                METHOD = method,
                BARCODE = barcode,
                START_TIME = startTime == default ? null : startTime,
                END_TIME = endTime == default ? null : endTime,
                PARAM_IN = paramIn,
                PARAM_OUT = paramOut,
                RESULT = result,
                CREATE_TIME = createTime == default ? DateTime.Now : createTime,
                REQUEST_NO = requestNo,
                REQUEST_TIME = startTime == default ? DateTime.Now : startTime,
                SUCCESS = result == "Success" ? 1 : 0,
            });
        }

        /// <summary>
        /// Strict less-than, so a record created exactly at before is kept.
        /// </summary>
        public Task<int> ClearInterfaceRecords(DateTime before) =>
            _database.From<T_INTERFACE_RECORD>().Where(r => r.CREATE_TIME < before).Delete();

        public async Task AddErrorFeedback(string method, string requestNo, string barcode, string paramIn, string paramOut, DateTime startTime)
        {
            // Each call adds a new row with FEEDBACK_COUNT 1; resends counted by
            // UpdateErrorFeedback raise it from there.
            await _database.Insert(new T_ERROR_FEEDBACK
            {
                METHOD = method,
                REQUEST_NO = requestNo,
                BARCODE = barcode,
                RESULT = "Fail",
                PARAM_IN = paramIn,
                PARAM_OUT = paramOut,
                FEEDBACK_COUNT = 1,
                START_TIME = startTime,
                LAST_END_TIME = DateTime.Now,
            });
        }

        /// <summary>
        /// Only rows whose RESULT is not "Success" count, so a feedback that was resent
        /// successfully is no longer pending.
        /// </summary>
        public async Task<bool> HasErrorFeedback(string method, string requestNo, string barcode) =>
            await _database.From<T_ERROR_FEEDBACK>()
                .Where(f => f.METHOD == method && f.REQUEST_NO == requestNo && f.BARCODE == barcode && f.RESULT != "Success").Single() != null;

        public async Task<(string Method, string RequestNo, string Barcode, string ParamIn, string Result)?> GetErrorFeedback(int id)
        {
            var feedback = await _database.From<T_ERROR_FEEDBACK>().Where(f => f.ID == id).Single();
            // Null for an unknown id, which callers can tell apart from a row with empty fields.
            return feedback == null ? null : (feedback.METHOD, feedback.REQUEST_NO, feedback.BARCODE, feedback.PARAM_IN, feedback.RESULT);
        }

        public async Task UpdateErrorFeedback(int id, bool success, string paramOut, DateTime endTime)
        {
            // The count is raised from its stored value, with a null count treated as 0. A row
            // added by AddErrorFeedback goes from 1 to 2 on its first resend, whatever the result.
            await _database.From<T_ERROR_FEEDBACK>().Where(f => f.ID == id).Update(f => new T_ERROR_FEEDBACK
            {
                RESULT = success ? "Success" : "Fail",
                PARAM_OUT = paramOut,
                FEEDBACK_COUNT = (f.FEEDBACK_COUNT ?? 0) + 1,
                LAST_END_TIME = endTime,
            });
        }
    }
}
