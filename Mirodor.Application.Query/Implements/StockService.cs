/*
 * Answers filtered queries over stock lines, safety-stock levels and movement records, plus a
 * batch-number lookup. Each domain has a private builder (GetStockSchema, GetSafetySchema,
 * GetRecordSchema) that turns each non-null argument into one more Where on an IDefaultDb schema,
 * so a null argument means no filter. Count methods take one aggregate row from that schema. List
 * and sum methods add Sort through the mapper, a fixed tie-break order, Page and Select, and list
 * results are mapped to view models with AutoMapper. A count and a list describe the same rows
 * only when given the same filter arguments.
 */
namespace Mirodor.Application.Query.Implements
{
	using global::AutoMapper;
	using Mirodor.Application.Query.Interfaces;
	using Mirodor.Application.Query.ViewModels;
	using Mirodor.Infrastructure.Database;
	using Mirodor.Infrastructure.Database.Repository.Default;
	using Mirodor.Infrastructure.Database.Repository.Default.Entities;
	using Order = Mirodor.Infrastructure.Database.SortOrder;

	public sealed class StockService : IStockService
	{
		private readonly IMapper _mapper;
		private readonly IDefaultDb _database;

		public StockService(IMapper mapper, IDefaultDb database)
		{
			_mapper = mapper;
			_database = database;
		}

		#region 库存查询
		public async Task<int> GetStockCount
		(
			int[] area, bool? pallet, bool? palletized, int[] category, string code, string name, string batch, string barcode, string cell, string qc, DateTime? inboundFrom,
			DateTime? inboundTo, DateTime? inventoryFrom, DateTime? inventoryTo, bool? overdue, bool? enabled, bool? excludeTask,
			string qualityState, string materialAgeStatus, DateTime? manufacturingDateFrom, DateTime? manufacturingDateTo, string remark, string supplier, string laneway, string workorderNo, string bill
		)
		{
			// Counts STORAGE_LIST_ID over the whole filter with no sort or paging, so this is the
			// total used for paging.
			var records = await GetStockSchema(area, pallet, palletized, category, code, name, batch,
				barcode, cell, qc, inboundFrom, inboundTo, inventoryFrom, inventoryTo, overdue, enabled,
				excludeTask, qualityState, materialAgeStatus, manufacturingDateFrom, manufacturingDateTo, remark, supplier, laneway, workorderNo, bill
			).Single(s => new
			{
				Count = Function.Count(s.STORAGE_LIST_ID),
			});
			return records.Count;
		}

		public async Task<decimal> GetStockQtySum
		(
			int[] area, bool? pallet, bool? palletized, int[] category, string code, string name, string batch, string barcode, string cell, string qc, DateTime? inboundFrom,
			DateTime? inboundTo, DateTime? inventoryFrom, DateTime? inventoryTo, bool? overdue, bool? enabled, bool? excludeTask,
			string sort, int? offset, int? limit, string qualityState, string materialAgeStatus, DateTime? manufacturingDateFrom, DateTime? manufacturingDateTo, string remark, string supplier, string laneway, string workorderNo, string bill)
		{
			// The sum covers only the rows of the requested page. For example, limit 20 adds at
			// most 20 QTY values, not the total over every match.
			var records = await GetStockSchema(area, pallet, palletized, category, code, name, batch,
				barcode, cell, qc, inboundFrom, inboundTo, inventoryFrom, inventoryTo, overdue, enabled,
				excludeTask, qualityState, materialAgeStatus, manufacturingDateFrom, manufacturingDateTo, remark, supplier, laneway, workorderNo, bill
			).Sort<V_STORAGE_LIST, Stock>(
				sort, _mapper
			).OrderBy(
				r => r.STORAGE_LIST_ID
			).Page(
				offset, limit
			).Select();
			return records.Sum(r => r.QTY);
		}

		public async Task<IEnumerable<Stock>> GetStockList
		(
			int[] area, bool? pallet, bool? palletized, int[] category, string code, string name, string batch, string barcode, string cell, string qc, DateTime? inboundFrom,
			DateTime? inboundTo, DateTime? inventoryFrom, DateTime? inventoryTo, bool? overdue, bool? enabled, bool? excludeTask,
			string sort, int? offset, int? limit, string qualityState, string materialAgeStatus, DateTime? manufacturingDateFrom, DateTime? manufacturingDateTo, string remark, string supplier, string laneway, string workorderNo, string bill
		)
		{
			// Sort applies the caller's sort string through the mapping between V_STORAGE_LIST and
			// Stock. STORAGE_LIST_ID is then ordered before Page cuts out offset and limit.
			var records = await GetStockSchema(area, pallet, palletized, category, code, name, batch,
				barcode, cell, qc, inboundFrom, inboundTo, inventoryFrom, inventoryTo, overdue, enabled,
				excludeTask, qualityState, materialAgeStatus, manufacturingDateFrom, manufacturingDateTo, remark, supplier, laneway, workorderNo, bill
			).Sort<V_STORAGE_LIST, Stock>(
				sort, _mapper
			).OrderBy(
				r => r.STORAGE_LIST_ID
			).Page(
				offset, limit
			).Select();
			return _mapper.Map<IEnumerable<Stock>>(records);
		}

		private ISchema<V_STORAGE_LIST> GetStockSchema
		(
			int[] area, bool? pallet, bool? palletized, int[] category, string code, string name, string batch, string barcode, string cell, string qc, DateTime? inboundFrom,
			DateTime? inboundTo, DateTime? inventoryFrom, DateTime? inventoryTo, bool? overdue, bool? enabled, bool? excludeTask,
			string qualityState, string materialAgeStatus, DateTime? manufacturingDateFrom, DateTime? manufacturingDateTo, string remark, string supplier, string laneway, string workorderNo, string bill
		)
		{
			var query = _database.From<V_STORAGE_LIST>();
			// area is an allowed list: a row matches only if its AREA_ID is in the array, so an
			// empty array matches nothing.
			if (area != null) { query = query.Where(s => area.Contains(s.AREA_ID)); }
			// true keeps CLASS_ID above 4 and false keeps CLASS_ID below 4. CLASS_ID exactly 4
			// matches neither, so it drops out whenever pallet has a value.
			if (pallet.HasValue) { query = pallet.Value ? query.Where(s => s.CLASS_ID > 4) : query.Where(s => s.CLASS_ID < 4); }
			// Barcodes starting with "#@" count as not palletized. Every other barcode counts as
			// palletized.
			if (palletized.HasValue) { query = palletized.Value ? query.Where(s => s.STOCK_BARCODE.StartsWith("#@") == false) : query.Where(s => s.STOCK_BARCODE.StartsWith("#@")); }
			if (category != null) { query = query.Where(s => category.Contains(s.CLASS_ID!.Value)); }
			if (code != null) { query = query.Where(s => s.GOODS_CODE.Contains(code)); }
			if (name != null) { query = query.Where(s => s.GOODS_NAME.Contains(name)); }
			if (batch != null) { query = query.Where(s => s.GOODS_BATCH_NO.Contains(batch)); }
			// An empty string matches only empty barcodes exactly. Any other value is a substring
			// match.
			if (barcode != null) { query = barcode == string.Empty ? query.Where(s => s.STOCK_BARCODE == barcode) : query.Where(s => s.STOCK_BARCODE.Contains(barcode)); }
			if (cell != null) { query = query.Where(s => s.CELL_NAME == cell); }
			// qc and qualityState both compare GOODS_QC_STATE for equality. If both are given but
			// differ, nothing matches.
			if (qc != null) { query = query.Where(s => s.GOODS_QC_STATE == qc); }
			if (qualityState != null) { query = query.Where(s => s.GOODS_QC_STATE == qualityState); }
			if (materialAgeStatus != null) { query = query.Where(s => s.GOODS_AGE_STATUS == materialAgeStatus); }
			if (inboundFrom != null) { query = query.Where(s => s.INBOUND_TIME >= inboundFrom); }
			// The To bounds add one day, so a date-only To value admits that whole day up to and
			// including the next midnight.
			if (inboundTo != null) { query = query.Where(s => s.INBOUND_TIME <= inboundTo.Value.AddDays(1)); }
			if (inventoryFrom != null) { query = query.Where(s => s.INVENTORY_TIME >= inventoryFrom); }
			if (inventoryTo != null) { query = query.Where(s => s.INVENTORY_TIME <= inventoryTo.Value.AddDays(1)); }
			// true means OVERDUE_TIME is set and non-zero. false means it is null or zero.
			if (overdue != null) { query = overdue.Value ? query.Where(s => s.OVERDUE_TIME != null && s.OVERDUE_TIME != 0) : query.Where(s => s.OVERDUE_TIME == null || s.OVERDUE_TIME == 0); }
			// enabled true keeps rows with the flag true, or with no flag plus QC null or "ok" and
			// not overdue. enabled false keeps rows with the flag false, or with no flag plus QC
			// "na" or "ng" or a non-zero OVERDUE_TIME. An unflagged row with another QC value
			// matches neither side.
			if (enabled != null) { query = enabled.Value ? query.Where(s => s.STORAGE_LIST_FLAG == (bool?)true || s.STORAGE_LIST_FLAG == null && (s.GOODS_QC_STATE == null || s.GOODS_QC_STATE == "ok") && (s.OVERDUE_TIME == null || s.OVERDUE_TIME == 0)) : query.Where(s => s.STORAGE_LIST_FLAG == false || s.STORAGE_LIST_FLAG == null && (s.GOODS_QC_STATE == "na" || s.GOODS_QC_STATE == "ng" || s.OVERDUE_TIME != 0)); }
			// Only true adds this filter. It drops stock whose barcode appears in any
			// T_MANAGE_MAIN row, using a subquery on barcodes.
			if (excludeTask == true) { var mainQuery = _database.From<T_MANAGE_MAIN>().Query(m => m.STOCK_BARCODE); query = query.Where(s => !mainQuery.Contains(s.STOCK_BARCODE)); }
			if (manufacturingDateFrom != null) { query = query.Where(s => s.GOODS_MFG >= manufacturingDateFrom); }
			if (manufacturingDateTo != null) { query = query.Where(s => s.GOODS_MFG <= manufacturingDateTo.Value.AddDays(1)); }
			if (remark != null) { query = query.Where(s => s.STORAGE_LIST_REMARK.Contains(remark)); }
			if (supplier != null) { query = query.Where(s => s.GOODS_SUPPLIER == supplier); }
			// An unparsable laneway falls back to 0, so the filter keeps CELL_LANEWAY 0 rather
			// than skipping the filter.
			if (laneway != null) { var way = 0; try { way = Convert.ToInt32(laneway); } catch { }; query = query.Where(s => s.CELL_LANEWAY == way); }
			if (workorderNo != null) { query = query.Where(s => s.WORKORDER_NO == workorderNo); }
			if (bill != null) { query = query.Where(s => s.GOODS_BILL_NO.Contains(bill)); }
			return query;
		}

		public async Task<int> GetSafetyCount(string type, int[] warehouse, int[] category, string code, string name)
		{
			// Counts SAFETY_ID over the same schema that the list uses, without sort or paging.
			var records = await GetSafetySchema(type, warehouse, category, code, name).Single(s => new
			{
				Count = Function.Count(s.SAFETY_ID),
			});
			return records.Count;
		}
		public async Task<IEnumerable<Safety>> GetSafetyList(string type, int[] warehouse, int[] category, string code, string name, string sort, int? offset, int? limit)
		{
			var records = await GetSafetySchema(type, warehouse, category, code, name).Sort<V_STORAGE_SAFETY, Safety>(
				sort, _mapper
			).OrderBy(
				s => s.GOODS_CODE
			).Page(
				offset, limit
			).Select();
			return _mapper.Map<IEnumerable<Safety>>(records);
		}

		private ISchema<V_STORAGE_SAFETY> GetSafetySchema(string type, int[] warehouse, int[] category, string code, string name)
		{
			// This base rule is always applied: goods flagged true or holding positive stock.
			var query = _database.From<V_STORAGE_SAFETY>().Where(s => s.GOODS_FLAG == true || s.STORAGE_QUANTITY > 0);
			// null adds no filter, and any unknown type falls to default, which keeps only
			// negative stock. "safety" treats a null limit as unbounded. For example, stock 50
			// with lower 10 and no upper counts as safety.
			switch (type)
			{
				case null: break;
				case "safety": query = query.Where(s => (s.LOWER_LIMIT == null || s.STORAGE_QUANTITY >= s.LOWER_LIMIT) && (s.UPPER_LIMIT == null || s.STORAGE_QUANTITY <= s.UPPER_LIMIT)); break; // 正常值（库存）
				case "warning": query = query.Where(s => s.STORAGE_QUANTITY < s.LOWER_LIMIT || s.STORAGE_QUANTITY > s.UPPER_LIMIT); break; // 预警值（库存）
				case "shortage": query = query.Where(s => s.STORAGE_QUANTITY < s.LOWER_LIMIT); break; // 库存不足
				case "excess": query = query.Where(s => s.STORAGE_QUANTITY > s.UPPER_LIMIT); break; // 保管超额
				default: query = query.Where(s => s.STORAGE_QUANTITY < 0); break; // 超限
			}
			// Narrows to safety rows that have any T_GOODS_SAFETY_LIST entry whose WAREHOUSE_ID is
			// in the list, using a subquery on SAFETY_ID.
			if (warehouse != null) { var query1 = _database.From<T_GOODS_SAFETY_LIST>().Where(s => warehouse.Contains(s.WAREHOUSE_ID)).Query(s => s.SAFETY_ID); query = query.Where(s => query1.Contains(s.SAFETY_ID)); }
			if (category != null) { query = query.Where(s => category.Contains(s.CLASS_ID)); }
			if (code != null) { query = query.Where(s => s.GOODS_CODE.Contains(code)); }
			if (name != null) { query = query.Where(s => s.GOODS_NAME.Contains(name)); }
			return query;
		}

		public async Task<int> GetRecordCount(int[] area, int[] category, string code, string name, string batch, string[] transaction, string barcode, string cell, string original, string destination, DateTime? beginFrom, DateTime? beginTo, DateTime? endFrom, DateTime? endTo, string bill, string slTarget, string orderInfo)
		{
			// Counts RECORD_ID with no sort or paging, matching what GetRecordList would page
			// through.
			var records = await GetRecordSchema(area, category, code, name, batch, transaction, barcode, cell, original, destination, beginFrom, beginTo, endFrom, endTo, bill, slTarget, orderInfo).Single(r => new
			{
				Count = Function.Count(r.RECORD_ID),
			});
			return records.Count;
		}
		public async Task<IEnumerable<Record>> GetRecordList(int[] area, int[] category, string code, string name, string batch, string[] transaction, string barcode, string cell, string original, string destination, DateTime? beginFrom, DateTime? beginTo, DateTime? endFrom, DateTime? endTo, string sort, int? offset, int? limit, string bill, string slTarget, string orderInfo)
		{
			// Records are ordered by RECORD_ID, newest first, after the caller's sort and before
			// paging.
			var record = await GetRecordSchema(area, category, code, name, batch, transaction, barcode, cell, original, destination, beginFrom, beginTo, endFrom, endTo, bill, slTarget, orderInfo).Sort<V_RECORD_LIST, Record>(
				sort, _mapper
			).OrderBy(
				r => r.RECORD_ID, Order.Desc
			).Page(
				offset, limit
			).Select();
			return _mapper.Map<IEnumerable<Record>>(record);
		}


		public async Task<decimal> GetRecordListQtySum(int[] area, int[] category, string code, string name, string batch, string[] transaction, string barcode, string cell, string original, string destination, DateTime? beginFrom, DateTime? beginTo, DateTime? endFrom, DateTime? endTo, string sort, int? offset, int? limit, string bill, string slTarget, string orderInfo)
		{
			var records = await GetRecordSchema(area, category, code, name, batch, transaction, barcode, cell, original, destination, beginFrom, beginTo, endFrom, endTo, bill, slTarget, orderInfo).Sort<V_RECORD_LIST, Record>(
				sort, _mapper
			).OrderBy(
				r => r.RECORD_ID, Order.Desc
			).Page(
				offset, limit
			).Select();
			// As with stock, this sums QTY over the current page only.
			return records.Sum(r => r.QTY);
		}

		private ISchema<V_RECORD_LIST> GetRecordSchema(int[] area, int[] category, string code, string name, string batch, string[] transaction, string barcode, string cell, string original, string destination, DateTime? beginFrom, DateTime? beginTo, DateTime? endFrom, DateTime? endTo, string bill, string slTarget, string orderInfo)
		{
			var query = _database.From<V_RECORD_LIST>();
			// A record matches when either its start or its end area is listed, so a move between
			// two listed areas appears once, not twice.
			if (area != null) { query = query.Where(r => area.Contains(r.START_AREA_ID) || area.Contains(r.END_AREA_ID)); }
			if (category != null) { query = query.Where(r => category.Contains(r.CLASS_ID!.Value)); }
			if (code != null) { query = query.Where(r => r.GOODS_CODE.Contains(code)); }
			if (name != null) { query = query.Where(r => r.GOODS_NAME.Contains(name)); }
			if (batch != null) { query = query.Where(r => r.GOODS_BATCH_NO.Contains(batch)); }
			if (transaction != null) { query = query.Where(r => transaction.Contains(r.RECORD_TYPE)); }
			if (barcode != null) { query = query.Where(r => r.STOCK_BARCODE.Contains(barcode)); }
			// cell matches either end exactly, while original and destination below are substring
			// matches on one end each.
			if (cell != null) { query = query.Where(r => r.START_CELL_NAME == cell || r.END_CELL_NAME == cell); }
			if (original != null) { query = query.Where(r => r.START_CELL_NAME.Contains(original)); }
			if (destination != null) { query = query.Where(r => r.END_CELL_NAME.Contains(destination)); }
			if (beginFrom != null) { query = query.Where(r => r.BEGIN_TIME >= beginFrom); }
			// Unlike the stock filters, these To bounds are used as given, with no extra day
			// added.
			if (beginTo != null) { query = query.Where(r => r.BEGIN_TIME <= beginTo); }
			if (endFrom != null) { query = query.Where(r => r.END_TIME >= endFrom); }
			if (endTo != null) { query = query.Where(r => r.END_TIME <= endTo); }
			// bill, slTarget and orderInfo are exact matches, while the stock filter on bill is a
			// substring match.
			if (bill != null) { query = query.Where(r => r.GOODS_BILL_NO == bill); }
			if (slTarget != null) { query = query.Where(r => r.SlTarget == slTarget); }
			if (orderInfo != null) { query = query.Where(r => r.OrderInfo == orderInfo); }
			return query;
		}

		public async Task<IEnumerable<Item>> GetBatchList(int? material)
		{
			// Only rows with a batch number are kept, ordered by it. A null or non-positive
			// material adds no goods filter, because null > 0 is false.
			var schema = _database.From<T_STORAGE_LIST>().Where(r => r.GOODS_BATCH_NO != null).OrderBy(r => r.GOODS_BATCH_NO);
			if (material > 0) { schema = schema.Where(r => r.GOODS_ID == material); }
			var batches = await schema.Select(
				r => new { r.GOODS_BATCH_NO }
			);
			// Duplicates are removed in memory, keeping the first occurrence in batch order. Each
			// batch becomes an Item whose code and name are both the batch number.
			return batches.DistinctBy(r => new { r.GOODS_BATCH_NO }).Select(
				r => new Item { Code = r.GOODS_BATCH_NO, Name = r.GOODS_BATCH_NO }
			).ToList();
		}
		#endregion
	}
}
