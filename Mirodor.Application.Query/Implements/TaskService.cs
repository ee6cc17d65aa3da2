/*
 * Answers task queries over the V_MANAGE_MAIN entity. GetTaskCount and GetTaskList both start from
 * the same filtered query built by GetTaskSchema, so a count and the pages of a list use the same
 * filter set. The count projects a single aggregate row. The list applies the caller's sort, then
 * orders by MANAGE_ID, pages the rows and maps the entities to view models with AutoMapper.
 */
using AutoMapper;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Application.Query.ViewModels;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Implements
{
    /// <summary>
    /// 任务查询服务实现
    /// </summary>
    public sealed class TaskService : ITaskService
    {

        #region 内部变量

        /// <summary>
        /// AutoMapper映射配置实例
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Source of every query built by this service.
        /// </summary>
        private readonly IDefaultDb _database;

        /// <summary>
        /// 构造一个任务查询服务实例
        /// </summary>
        /// <param name="mapper">AutoMapper映射</param>
        /// <param name="database">数据库访问</param>
        public TaskService(IMapper mapper, IDefaultDb database) => (_mapper, _database) = (mapper, database);

        public async Task<int> GetTaskCount(int[] area, string type, string qualityState, string barcode, string original, string destination, DateTime? timeFrom, DateTime? timeTo)
        {
            // Reduces the filtered rows to one row holding the count of MANAGE_ID values, then
            // unwraps that number.
            var count = await GetTaskSchema(area, type, qualityState, barcode, original, destination, timeFrom, timeTo).Single(m => new { Count = Function.Count(m.MANAGE_ID) });
            return count.Count;
        }

        public async Task<IEnumerable<ViewModels.Task>> GetTaskList(int[] area, string type, string qualityState, string barcode, string original, string destination, DateTime? timeFrom, DateTime? timeTo, string sort, int? offset, int? limit)
        {
            // The mapper is handed to Sort along with the sort text. MANAGE_ID ordering is added
            // before paging, and offset and limit are passed through as given, null included.
            var data = await GetTaskSchema(area, type, qualityState, barcode, original, destination, timeFrom, timeTo)
                .Sort<Mirodor.Infrastructure.Database.Repository.Default.Entities.V_MANAGE_MAIN, ViewModels.Task>(sort, _mapper)
                .OrderBy(r => r.MANAGE_ID)
                .Page(offset, limit)
                .Select();
            return _mapper.Map<IEnumerable<ViewModels.Task>>(data);
        }

        /// <summary>
        /// Each argument left null (or a time without a value) adds no condition, so all nulls
        /// select the whole view. Conditions that are added stack, so a row must meet all of them.
        /// </summary>
        private ISchema<Mirodor.Infrastructure.Database.Repository.Default.Entities.V_MANAGE_MAIN> GetTaskSchema(int[] area, string type, string qualityState, string barcode, string original, string destination, DateTime? timeFrom, DateTime? timeTo)
        {
            var schema = _database.From<Mirodor.Infrastructure.Database.Repository.Default.Entities.V_MANAGE_MAIN>();

            if (area is not null)
            {
                // A row matches when either its start area or its end area is in the list. An
                // empty array matches no rows.
                schema = schema.Where(m => area.Contains(m.START_AREA_ID) || area.Contains(m.END_AREA_ID));
            }
            if (type is not null)
            {
                schema = schema.Where(m => m.MANAGE_TYPE == type);
            }
            if (barcode is not null)
            {
                // Barcode and the two cell names match by substring, unlike type and quality
                // state, which must be equal.
                schema = schema.Where(m => m.STOCK_BARCODE.Contains(barcode));
            }
            if (original is not null)
            {
                schema = schema.Where(m => m.START_CELL_NAME.Contains(original));
            }
            if (destination is not null)
            {
                schema = schema.Where(m => m.END_CELL_NAME.Contains(destination));
            }
            if (timeFrom.HasValue)
            {
                schema = schema.Where(m => m.BEGIN_TIME >= timeFrom.Value);
            }
            if (timeTo.HasValue)
            {
                // One day is added to the upper bound and the comparison is inclusive. A timeTo at
                // midnight keeps rows up to and including midnight of the following day.
                schema = schema.Where(m => m.BEGIN_TIME <= timeTo.Value.AddDays(1));
            }
            if (qualityState is not null)
            {
                schema = schema.Where(m => m.GOODS_QC_STATE == qualityState);
            }
            return schema;
        }
        #endregion

    }
}
