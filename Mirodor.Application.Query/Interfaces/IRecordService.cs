/*
 * Contract for querying logged records. Interface records, API records and error feedback each
 * have a count and a list method. Each list method takes the same filters as its count plus sort,
 * offset and limit. Time filters come as from/to pairs.
 */
using Mirodor.Application.Query.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface IRecordService
    {
        Task<Int32> GetInterfaceRecordCount(String direction, String method, String requestNo, String barcode, String result, DateTime? beginTimeFrom, DateTime? beginTimeTo, DateTime? endTimeFrom, DateTime? endTimeTo);

        Task<IEnumerable<InterfaceRecord>> GetInterfaceRecordList(String direction, String method, String requestNo, String barcode, String result, DateTime? beginTimeFrom, DateTime? beginTimeTo, DateTime? endTimeFrom, DateTime? endTimeTo, string? sort, Int32? offset, int? limit);

        Task<IEnumerable<ApiRecord>> GetApiRecordList(String? userName, String? method, String? controlerName, DateTime? requestTimeFrom, DateTime? requestTimeTo, String sort, Int32? offset, Int32? limit);

        Task<Int32> GetApiRecordCount(String? userName, String? method, String? controlerName, DateTime? requestTimeFrom, DateTime? requestTimeTo);

        /// <summary>
        /// Unlike the count and list methods, both time bounds are required here. The result is an
        /// untyped Object, so its shape is set only by the implementation.
        /// </summary>
        Task<Object> RecordStatistics(DateTime requestTimeFrom, DateTime requestTimeTo, String statisticsType, Boolean bAC, string statisticsType2);

        /// <summary>
        /// result is an array, so several result values can be filtered in one call.
        /// </summary>
        Task<IEnumerable<ErrFeedback>> GetErrfeedbackList(String? method, String? requestNo, string? barcode, string[] result, DateTime? beginTimeFrom, DateTime? beginTimeTo, DateTime? lastendTimeFrom, DateTime? lastendTimeTo, string? sort, Int32? offset, int? limit);
        /// <summary>
        /// Here result is declared nullable, while the list method declares it without the
        /// annotation.
        /// </summary>
        Task<int> GetErrfeedbackCount(string? method, string? requestNo, string? barcode, string[]? result, DateTime? beginTimeFrom, DateTime? beginTimeTo, DateTime? lastendTimeFrom, DateTime? lastendTimeTo);
    }
}
