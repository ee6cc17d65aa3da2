/*
 * Holds helpers shared by the statistics and error-feedback queries. These are an optional-filter
 * builder for T_ERROR_FEEDBACK; MySQL DATE_FORMAT/STR_TO_DATE format pairs that bucket a timestamp
 * into its day, the Monday of its ISO week (%x%v), or the first of its month; a quoted WHERE
 * fragment covering the time range, the CHECK_SINGLE value and the daily time window; and the
 * RecordStatisticsData result type. The DATE_FORMAT format carries its own quotes, while the
 * STR_TO_DATE one is wrapped in double quotes by its caller. The where fragment starts with " and"
 * and ends with a space so it can sit between an existing WHERE and the next clause. The fragments
 * are pasted into the raw SQL of the ByStock statistics methods in RecordService.cs.
 */
using Mirodor.Application.Query.Dtos.Record;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Extensions;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Mirodor.Infrastructure.Utilities.Extensions;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Mirodor.Application.Query.Implements;

public sealed partial class RecordService : IRecordService
{
    /// <summary>
    /// 获取错误反馈数据库查询建造器
    /// </summary>
    /// <param name="method">接口</param>
    /// <param name="requestNo">请求编号</param>
    /// <param name="barcode">出库条码</param>
    /// <param name="result">结果</param>
    /// <param name="beginTimeFrom">最后开始时间开始</param>
    /// <param name="beginTimeTo">最后开始时间结束</param>
    /// <param name="endTimeFrom">最后结束时间开始</param>
    /// <param name="endTimeTo">最后结束时间结束</param>
    /// <returns></returns>
    private ISchema<T_ERROR_FEEDBACK> GetErrFeedbackSchema(string? method,
        string? requestNo,
        string? barcode,
        string[]? result,
        DateTime? beginTimeFrom,
        DateTime? beginTimeTo,
        DateTime? endTimeFrom,
        DateTime? endTimeTo)
    {
        // Each non-null argument adds one condition, so all-null arguments select every row.
        // method, requestNo and barcode match as substrings, and result matches any value in the
        // given array.
        var schema = _database.From<T_ERROR_FEEDBACK>();
        if (method != null)
            schema = schema.Where(r => r.METHOD.Contains(method));
        if (requestNo != null)
            schema = schema.Where(r => r.REQUEST_NO.Contains(requestNo));
        if (barcode != null)
            schema = schema.Where(r => r.BARCODE!.Contains(barcode));
        if (result != null)
            schema = schema.Where(r => result.Contains(r.RESULT));
        if (beginTimeFrom.HasValue)
            schema = schema.Where(r => r.START_TIME >= beginTimeFrom.Value);
        // AddDays(1) makes a date-only To bound cover that whole day, up to and including midnight
        // after it; the end-time bound below works the same way.
        if (beginTimeTo.HasValue)
            schema = schema.Where(r => r.START_TIME <= beginTimeTo.Value.AddDays(1));
        if (endTimeFrom.HasValue)
            schema = schema.Where(r => r.LAST_END_TIME >= endTimeFrom.Value);
        if (endTimeTo.HasValue)
            schema = schema.Where(r => r.LAST_END_TIME <= endTimeTo.Value.AddDays(1));
        return schema;
    }

    /// <summary>
    /// 统计周期的DATE_FORMAT格式（带引号），日：当天，周：周一，月：月初
    /// </summary>
    private static string getDATEFORMATquery(string statisticsType) => statisticsType switch
    {
        "week" => "'%x%v Monday'",
        "month" => "'%Y-%m-01'",
        _ => "'%Y-%m-%d'"
    };

    /// <summary>
    /// 与getDATEFORMATquery对应的STR_TO_DATE格式（不带引号）
    /// </summary>
    private static string getSTRquery(string statisticsType) => statisticsType == "week" ? "%x%v %W" : "%Y-%m-%d";

    /// <summary>
    /// 请求时间范围、自动/人工上架、时段的查询条件，以and开头、空格结尾
    /// </summary>
    private static string createTimeWhereQuery(DateTime requestTimeFrom, DateTime requestTimeTo, bool bAC, TimeSpan pickTimeFrom, TimeSpan pickTimeTo) =>
        $" and r.REQUEST_TIME >= '{requestTimeFrom:yyyy-MM-dd HH:mm:ss}' and r.REQUEST_TIME <= '{requestTimeTo:yyyy-MM-dd HH:mm:ss}'" +
        $" and r.CHECK_SINGLE = '{(bAC ? "1" : "0")}'" +
        $" and TIME(r.REQUEST_TIME) between '{pickTimeFrom:hh\\:mm\\:ss}' and '{pickTimeTo:hh\\:mm\\:ss}' ";

    #region 内部类
    public partial class RecordStatisticsData
    {
        /// <summary>
        /// Series label; per-goods labels start with the goods name.
        /// </summary>
        public string Name { get; set; } = default!;
        /// <summary>
        /// One value per xDates entry, in the same order.
        /// </summary>
        public int[] Data { get; set; } = default!;
        /// <summary>
        /// Period label used to join per-period rows to xDates.
        /// </summary>
        public string Date { get; set; }
        public int CountBatch { get; set; }
        public int CountSingle { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Rows in the period that did not end in Success.
        /// </summary>
        public int ErrorCount { get; set; }
        /// <summary>
        /// Rows whose result is WMSSpare.
        /// </summary>
        public int SpareCount { get; set; }
    }
    #endregion
}
