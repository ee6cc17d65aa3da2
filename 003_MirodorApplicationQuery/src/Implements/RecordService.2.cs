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
        if (beginTimeTo.HasValue)
            schema = schema.Where(r => r.START_TIME <= beginTimeTo.Value.AddDays(1));
        if (endTimeFrom.HasValue)
            schema = schema.Where(r => r.LAST_END_TIME >= endTimeFrom.Value);
        if (endTimeTo.HasValue)
            schema = schema.Where(r => r.LAST_END_TIME <= endTimeTo.Value.AddDays(1));
        return schema;
    }

    #region 内部类
    private class RecordStatisticsData
    {
        public string Name { get; set; } = default!;
        public int[] Data { get; set; } = default!;
    }
    #endregion
}
