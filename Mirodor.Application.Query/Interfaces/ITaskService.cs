/*
 * Contract for task queries: a count and a list over the same filters (area ids, type,
 * qualityState, barcode, original, destination and a time range). The list adds sort, offset and
 * limit.
 */
using Mirodor.Application.Query.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface ITaskService
    {
        Task<Int32> GetTaskCount(Int32[] area, String type, String qualityState, String barcode, String original, String destination, DateTime? timeFrom, DateTime? timeTo);

        /// <summary>
        /// Written as ViewModels.Task because Task alone would clash with
        /// System.Threading.Tasks.Task.
        /// </summary>
        Task<IEnumerable<ViewModels.Task>> GetTaskList(Int32[] area, String type, string qualityState, String barcode, String original, String destination, DateTime? timeFrom, DateTime? timeTo, String sort, Int32? offset, Int32? limit);
    }
}
