/*
 * Contract for stock queries. Stock rows, Safety entries and stock Records each come as a
 * count/list pair. It also offers quantity sums for stock and for records, and a batch list per
 * material. The stock methods share a long filter set: area and category id arrays, text matches,
 * date ranges and flags. The record methods share another set with transaction codes, origin and
 * destination. Several methods default every parameter to null, so callers can name only the
 * filters they need.
 */
using Mirodor.Application.Query.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface IStockService
    {
        /// <summary>
        /// No defaults here, so every filter must be passed, even as null. The order matches
        /// GetStockList up to excludeTask; after that, the list inserts sort, offset and limit
        /// before qualityState.
        /// </summary>
        Task<Int32> GetStockCount(Int32[] area, Boolean? pallet, Boolean? palletized, Int32[] category, String code, String name, String batch, String barcode, string cell, String qc, DateTime? inboundFrom, DateTime? inboundTo, DateTime? inventoryFrom, DateTime? inventoryTo, Boolean? overdue, Boolean? enabled, Boolean? excludeTask, String qualityState, String materialAgeStatus, DateTime? manufacturingDateFrom, DateTime? manufacturingDateTo, String remark, string? supplier, string? laneway, string? workorderNo, string? bill);

        /// <summary>
        /// Takes the list's full parameter set, including sort, offset and limit, all optional.
        /// </summary>
        Task<Decimal> GetStockQtySum(Int32[] area = null, Boolean? pallet = null, Boolean? palletized = null, Int32[] category = null, String code = null, String name = null, String batch = null, String barcode = null, string cell = null, String qc = null, DateTime? inboundFrom = null, DateTime? inboundTo = null, DateTime? inventoryFrom = null, DateTime? inventoryTo = null, Boolean? overdue = null, Boolean? enabled = null, Boolean? excludeTask = null, String sort = null, Int32? offset = null, Int32? limit = null, String qualityState = null, String materialAgeStatus = null, DateTime? manufacturingDateFrom = null, DateTime? manufacturingDateTo = null, String remark = null, string? supplier = null, string? laneway = null, string? workorderNo = null, string? bill = null);

        /// <summary>
        /// Positional callers must place sort, offset and limit between excludeTask and
        /// qualityState, unlike in GetStockCount.
        /// </summary>
        Task<IEnumerable<Stock>> GetStockList(Int32[] area, Boolean? pallet, Boolean? palletized, Int32[] category, String code, String name, String batch, String barcode, string cell, String qc, DateTime? inboundFrom, DateTime? inboundTo, DateTime? inventoryFrom, DateTime? inventoryTo, Boolean? overdue, Boolean? enabled, Boolean? excludeTask, String sort, Int32? offset, Int32? limit, String qualityState, String materialAgeStatus, DateTime? manufacturingDateFrom, DateTime? manufacturingDateTo, String remark, string? supplier, string? laneway, string? workorderNo, string? bill);

        /// <summary>
        /// Filters by type, warehouse and category id arrays, and code and name text; the list adds
        /// sort, offset and limit.
        /// </summary>
        Task<Int32> GetSafetyCount(String type, Int32[] warehouse, Int32[] category, String code, String name);

        Task<IEnumerable<Safety>> GetSafetyList(String type, Int32[] warehouse, Int32[] category, String code, String name, String sort, Int32? offset, Int32? limit);

        /// <summary>
        /// The count takes filters only. GetRecordList and GetRecordListQtySum insert sort, offset
        /// and limit between endTo and bill. Positional arguments after endTo therefore differ
        /// between them, so named arguments keep calls aligned.
        /// </summary>
        Task<Int32> GetRecordCount(Int32[] area = null, Int32[] category = null, String code = null, String name = null, String batch = null, String[] transaction = null, String barcode = null, string cell = null, String original = null, String destination = null, DateTime? beginFrom = null, DateTime? beginTo = null, DateTime? endFrom = null, DateTime? endTo = null, string? bill = null, string? slTarget = null, string? orderInfo = null);

        Task<IEnumerable<Record>> GetRecordList(Int32[] area = null, Int32[] category = null, String code = null, String name = null, String batch = null, String[] transaction = null, String barcode = null, string cell = null, String original = null, String destination = null, DateTime? beginFrom = null, DateTime? beginTo = null, DateTime? endFrom = null, DateTime? endTo = null, String sort = null, Int32? offset = null, Int32? limit = null, string? bill = null, string? slTarget = null, string? orderInfo = null);

        /// <summary>
        /// Batches come back as Item view models for an optional material id.
        /// </summary>
        Task<IEnumerable<Item>> GetBatchList(Int32? material);
        Task<Decimal> GetRecordListQtySum(Int32[] area = null, Int32[] category = null, String code = null, String name = null, String batch = null, String[] transaction = null, String barcode = null, string cell = null, String original = null, String destination = null, DateTime? beginFrom = null, DateTime? beginTo = null, DateTime? endFrom = null, DateTime? endTo = null, String sort = null, Int32? offset = null, Int32? limit = null, string? bill = null, string? slTarget = null, string? orderInfo = null);
    }
}
