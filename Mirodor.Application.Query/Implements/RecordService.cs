/*
 * Query side for interface logs, API call logs, error feedback and inbound/outbound period
 * statistics. Each list/count pair shares a private schema builder, so a count always uses the
 * same filters as the page it accompanies; lists are mapped to view models with the injected
 * IMapper. RecordStatistics is the entry point for the period charts: it builds the period labels
 * (xDates), then calls the quantity or count methods in the other parts of this partial class. The
 * In/Out statistics methods aggregate T_INTERFACE_RECORD per period, either through the query
 * builder or through hand-built MySQL. They then align the results to xDates and add overall
 * totals.
 */
using AutoMapper;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Application.Query.ViewModels;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Order = Mirodor.Infrastructure.Database.SortOrder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Implements
{
    public sealed partial class RecordService : IRecordService
    {
        /// <summary>
        /// Maps entity rows to returned view models and is passed to Sort along with each caller's
        /// sort key.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Source of every query in this partial class.
        /// </summary>
        private readonly IDefaultDb _database;
        public RecordService(IMapper mapper, IDefaultDb database)
        {
            _mapper = mapper;
            _database = database;
        }

        #region 接口日志
        /// <summary>
        /// Runs COUNT(ID) over the same filtered schema as GetInterfaceRecordList, so paging totals
        /// match the list.
        /// </summary>
        public async Task<int> GetInterfaceRecordCount(string direction, string method, string requestNo, string barcode, string result, DateTime? beginTimeFrom, DateTime? beginTimeTo, DateTime? endTimeFrom, DateTime? endTimeTo)
        {
            return (await GetInterfaceRecordSchema(direction, method, requestNo, barcode, result, beginTimeFrom, beginTimeTo, endTimeFrom, endTimeTo).Single(r => new
            {
                Count = Function.Count(r.ID)
            })).Count;
        }
        /// <summary>
        /// The caller's sort key is applied through Sort first, then START_TIME and ID descending
        /// are added as ordering; Page applies offset and limit last.
        /// </summary>
        public async Task<IEnumerable<InterfaceRecord>> GetInterfaceRecordList(string direction, string method, string requestNo, string barcode, string result, DateTime? beginTimeFrom, DateTime? beginTimeTo, DateTime? endTimeFrom, DateTime? endTimeTo, string sort, int? offset, int? limit)
        {
            return _mapper.Map<IEnumerable<InterfaceRecord>>(await GetInterfaceRecordSchema(direction, method, requestNo, barcode, result, beginTimeFrom, beginTimeTo, endTimeFrom, endTimeTo).Sort<T_INTERFACE_RECORD, InterfaceRecord>(sort, _mapper).OrderBy(r => r.START_TIME, Order.Desc).OrderBy(r => r.ID, Order.Desc).Page(offset, limit).Select());
        }
        /// <summary>
        /// Only null skips a filter here, so an empty string still reaches Contains. direction,
        /// method, requestNo and barcode match substrings, while result must match exactly.
        /// </summary>
        private ISchema<T_INTERFACE_RECORD> GetInterfaceRecordSchema(string direction, string method, string requestNo, string barcode, string result, DateTime? beginTimeFrom, DateTime? beginTimeTo, DateTime? endTimeFrom, DateTime? endTimeTo)
        {

            var schema = _database.From<T_INTERFACE_RECORD>();
            if (direction != null) schema = schema.Where(r => r.DIRECTION.Contains(direction));
            if (method != null) schema = schema.Where(r => r.METHOD.Contains(method));
            if (requestNo != null) schema = schema.Where(r => r.REQUEST_NO.Contains(requestNo));
            if (barcode != null) schema = schema.Where(r => r.BARCODE.Contains(barcode));
            if (result != null) schema = schema.Where(r => r.RESULT == result);
            if (beginTimeFrom.HasValue) schema = schema.Where(r => r.START_TIME >= beginTimeFrom.Value);
            // To bounds get one extra day so a date-only value covers that whole day.
            if (beginTimeTo.HasValue) schema = schema.Where(r => r.START_TIME <= beginTimeTo.Value.AddDays(1));
            if (endTimeFrom.HasValue) schema = schema.Where(r => r.END_TIME >= endTimeFrom.Value);
            if (endTimeTo.HasValue) schema = schema.Where(r => r.END_TIME <= endTimeTo.Value.AddDays(1));
            return schema;
        }
        #endregion
        #region api查询
        /// <summary>
        /// API查询数量
        /// </summary>
        public async Task<int> GetApiRecordCount(string userName, string method, string controlerName, DateTime? requestTimeFrom, DateTime? requestTimeTo)
        {
            // Runs COUNT(ID) over the same filters as GetApiRecordList.
            return (await GetApiRecordSchema(userName, method, controlerName, requestTimeFrom, requestTimeTo).Single(r => new
            {
                Count = Function.Count(r.ID)
            })).Count;
        }

        /// <summary>
        /// API查询列表
        /// </summary>
        public async Task<IEnumerable<ApiRecord>> GetApiRecordList(string userName, string method, string controlerName, DateTime? requestTimeFrom, DateTime? requestTimeTo, string sort, int? offset, int? limit)
        {
            // Newest first by ID, added after the caller's sort.
            return _mapper.Map<IEnumerable<ApiRecord>>(await GetApiRecordSchema(userName, method, controlerName, requestTimeFrom, requestTimeTo).Sort<V_API_RECORD, ApiRecord>(sort, _mapper).OrderBy(r => r.ID, Order.Desc).Page(offset, limit).Select());
        }
        /// <summary>
        /// API查询
        /// </summary>
        private ISchema<V_API_RECORD> GetApiRecordSchema(string userName, string method, string controlerName, DateTime? requestTimeFrom, DateTime? requestTimeTo)
        {
            var schema = _database.From<V_API_RECORD>();
            // Unlike the interface-record filter, empty strings are skipped here as well as null.
            if (!string.IsNullOrEmpty(userName)) schema = schema.Where(r => r.USER_NAME.Contains(userName));
            if (!string.IsNullOrEmpty(method)) schema = schema.Where(r => r.METHOD.Contains(method));
            if (!string.IsNullOrEmpty(controlerName)) schema = schema.Where(r => r.CONTROLLER_NAME.Contains(controlerName));
            if (requestTimeFrom.HasValue) schema = schema.Where(r => r.REQUEST_TIME >= requestTimeFrom.Value);
            // Adding one day makes a date-only To bound include that whole day.
            if (requestTimeTo.HasValue) schema = schema.Where(r => r.REQUEST_TIME <= requestTimeTo.Value.AddDays(1));
            return schema;
        }
        #endregion
        #region 日志统计
        /// <summary>
        /// 日志统计
        /// </summary>
        public async Task<object> RecordStatistics(DateTime startTimeFrom, DateTime endTimeTo, string statisticsType, bool bAC, string statisticsType2)
        {
            var xDates = new List<string>();
            List<RecordStatisticsData> inDataList = new List<RecordStatisticsData>();
            List<RecordStatisticsData> outDataList = new List<RecordStatisticsData>();
            TimeSpan pickTimeFrom = new TimeSpan(startTimeFrom.Hour, startTimeFrom.Minute, startTimeFrom.Second);
            TimeSpan pickTimeTo = new TimeSpan(endTimeTo.Hour, endTimeTo.Minute, (endTimeTo.Hour == 23 && endTimeTo.Minute == 59) ? 59 : 0); 
            DateTime requestTimeFrom = startTimeFrom;
            DateTime requestTimeTo = endTimeTo;
            #region 获取xDates
            switch (statisticsType)
            {
                case "day":
                    // Steps one day at a time from the start while still at or before the end,
                    // keeping the time of day. With a start at 10:00 and an end at 09:00 two days
                    // later, only two labels are produced.
                    for (var i = requestTimeFrom; i <= requestTimeTo; i = i.AddDays(1))
                    {
                        xDates.Add(i.ToString("yyyy-MM-dd"));
                    }
                    if(statisticsType2 == "EA")
                    {
                        inDataList.AddRange(await GetRecordStatisticsDataAsync(requestTimeFrom, requestTimeTo, statisticsType, bAC, xDates));
                        // Passing xDates as a List<string> binds this call to the quantity
                        // overload of RecordStatistics, not back to this method.
                        outDataList.AddRange(await RecordStatistics(requestTimeFrom, requestTimeTo, statisticsType, bAC, xDates));
                    }
                    else
                    {
                        inDataList.AddRange(await GetInfeedCountStatisticsByTime(requestTimeFrom, requestTimeTo, xDates, statisticsType, bAC));
                        // OutboundStatistics returns object, so its list is cast back here.
                        outDataList.AddRange((List<RecordStatisticsData>)await OutboundStatistics(requestTimeFrom, requestTimeTo, xDates, statisticsType, bAC));
                    }
                    
                    break;
                case "week":
                    // (DayOfWeek + 6) % 7 is the number of days since Monday (Sunday 0 → 6, Monday
                    // 1 → 0, Thursday 4 → 3). So timeFrom is the Monday of the start's week and
                    // timeTo the Sunday of the end's week; the time of day is kept.
                    DateTime timeFrom = requestTimeFrom.AddDays(0 - (Convert.ToInt16(requestTimeFrom.DayOfWeek) + 6) % 7);
                    DateTime timeTo = requestTimeTo.AddDays(6 - (Convert.ToInt16(requestTimeTo.DayOfWeek) + 6) % 7);
                    for (var i = timeFrom; i <= timeTo; i = i.AddDays(7))
                    {
                        // Each week label is that week's Monday date in yyyy-MM-dd.
                        xDates.Add(i.ToString("yyyy-MM-dd"));
                    }
                    if (statisticsType2 == "EA")
                    {
                        // Queries use the widened Monday-to-Sunday range, not the caller's bounds.
                        inDataList.AddRange(await GetRecordStatisticsDataAsync(timeFrom, timeTo, statisticsType, bAC, xDates));
                        outDataList.AddRange(await RecordStatistics(timeFrom, timeTo, statisticsType, bAC, xDates));
                    }
                    else
                    {
                        inDataList.AddRange(await GetInfeedCountStatisticsByTime(timeFrom, timeTo, xDates, statisticsType, bAC));
                        outDataList.AddRange((List<RecordStatisticsData>)await OutboundStatistics(timeFrom, timeTo, xDates, statisticsType, bAC));
                    }
                    break;
                case "month":
                    // AddDays(1 - Day) moves to the 1st of the month. For the end, the 1st plus
                    // one month minus one day is the month's last day; for example, the 15th of a
                    // 30-day month becomes the 30th.
                    DateTime monthTimeFrom = requestTimeFrom.AddDays(1 - requestTimeFrom.Day);
                    DateTime monthTimeTo = requestTimeTo.AddDays(1 - requestTimeTo.Day).AddMonths(1).AddDays(-1);
                    for (var i = monthTimeFrom; i <= monthTimeTo; i = i.AddMonths(1))
                    {
                        // Month labels are yyyy-MM, one per month from the first to the last month
                        // touched.
                        xDates.Add(i.ToString("yyyy-MM"));
                    }
                    if (statisticsType2 == "EA")
                    {
                        inDataList.AddRange(await GetRecordStatisticsDataAsync(monthTimeFrom, monthTimeTo, statisticsType, bAC, xDates));
                        outDataList.AddRange(await RecordStatistics(monthTimeFrom, monthTimeTo, statisticsType, bAC, xDates));
                    }
                    else
                    {
                        inDataList.AddRange(await GetInfeedCountStatisticsByTime(monthTimeFrom, monthTimeTo, xDates, statisticsType, bAC));
                        outDataList.AddRange((List<RecordStatisticsData>)await OutboundStatistics(monthTimeFrom, monthTimeTo, xDates, statisticsType, bAC));
                    }
                    break;
            }
            #endregion

            // xDate gives the x-axis labels; inData and outData hold one series per label, with
            // Data aligned to those labels.
            return new
            {
                xDate = xDates.ToArray(),
                inData = inDataList,
                outData = outDataList
            };

        }


        /// <summary>
        /// 获取入库统计
        /// </summary>
        public async Task<object> GetInRecordStatistics(DateTime requestTimeFrom, DateTime requestTimeTo, List<string> xDates, bool bAC, string statisticsType, TimeSpan pickTimeFrom, TimeSpan pickTimeTo)
        {
            // Builds inbound statistics with the query builder: per-period counts aligned to
            // xDates, plus totals over the whole filtered range. Rows come from
            // GetInRecordStatisticsSchema, so its direction, CHECK_SINGLE and time-window rules
            // apply.
            var statistics = new List<RecordStatisticsData>();
            var schema = GetInRecordStatisticsSchema(requestTimeFrom, requestTimeTo, bAC, statisticsType, pickTimeFrom, pickTimeTo);
            // 汇总
            if (statisticsType == "day")
            {
                // Per period, Count counts rows, CountSingle counts those with a null SINGLE_FLAG,
                // and CountBatch counts the rest. The ErrorCount column first sums Success rows;
                // the mapping below turns it into failures as Count minus successes, so 10 rows
                // with 7 successes give ErrorCount 3. SpareCount counts WMSSpare results.
                statistics.AddRange(
                     (await schema.Select(r => new
                     {
                         Date = Function.DateFun(r.REQUEST_TIME, statisticsType, "yyyy-MM-dd"),
                         CountSingle = Function.Availability(Function.Case.When(r.SINGLE_FLAG == null).Then(1).Else(0)).Default(0).Sum(),
                         CountBatch = Function.Availability(Function.Case.When(r.SINGLE_FLAG != null).Then(1).Else(0)).Default(0).Sum(),
                         Count = Function.Count(r.ID),
                         ErrorCount = Function.Availability(Function.Case.When(r.RESULT == "Success").Then(1).Else(0)).Default(0).Sum(),
                         SpareCount = Function.Availability(Function.Case.When(r.RESULT == "WMSSpare").Then(1).Else(0)).Default(0).Sum()
                     }).GroupBy(r => r.Date).OrderBy(r => r.Date)).Select(r => new RecordStatisticsData
                     {
                         Date = r.Date,
                         CountBatch = r.CountBatch,
                         CountSingle = r.CountSingle,
                         Count = r.Count,
                         ErrorCount = r.Count - r.ErrorCount,
                         SpareCount = r.SpareCount
                     })
                    );
            }
            else
            {
                statistics.AddRange(
                     (await schema.Select(r => new
                     {
                         Date = Function.DateFun(r.REQUEST_TIME, statisticsType, "yyyy-MM-dd"),
                         CountSingle = Function.Availability(Function.Case.When(r.SINGLE_FLAG == null).Then(1).Else(0)).Default(0).Sum(),
                         CountBatch = Function.Availability(Function.Case.When(r.SINGLE_FLAG != null).Then(1).Else(0)).Default(0).Sum(),
                         Count = Function.Count(r.ID),
                         ErrorCount = Function.Availability(Function.Case.When(r.RESULT == "Success").Then(1).Else(0)).Default(0).Sum(),
                         SpareCount = Function.Availability(Function.Case.When(r.RESULT == "WMSSpare").Then(1).Else(0)).Default(0).Sum()
                     }).GroupBy(r => r.Date).OrderBy(r => r.Date)).Select(r => new RecordStatisticsData
                     {
                         Date = r.Date,
                         CountBatch = r.CountBatch,
                         CountSingle = r.CountSingle,
                         Count = r.Count,
                         ErrorCount = r.Count - r.ErrorCount,
                         SpareCount = r.SpareCount
                     })
                    );
            }


            // 收集数据
            var data = xDates.GroupJoin(statistics, o => o, n => n.Date, (o, n) => n.Count() == 0 ? new RecordStatisticsData
            {
                Date = o,
                CountBatch = 0,
                CountSingle = 0,
                Count = 0,
                ErrorCount = 0,
                SpareCount = 0
            } : n.First());

            // Totals come straight from the filtered schema as one aggregate row, using the same
            // failure rule (rows minus successes); they are not summed from the per-period list.
            var result = await schema.Single(r => new
            {
                Error = Function.Availability(Function.Count(r.ID) - Function.Availability(Function.Sum(Function.Case.When(r.RESULT == "Success").Then(1).Else(0)), 0), 0),
                Spare = Function.Availability(Function.Sum(Function.Case.When(r.RESULT == "WMSSpare").Then(1).Else(0)), 0),
                Count = Function.Count(r.ID),
                Single = Function.Availability(Function.Sum(Function.Case.When(r.SINGLE_FLAG == null).Then(1).Else(0)), 0),
                Batch = Function.Availability(Function.Sum(Function.Case.When(r.SINGLE_FLAG != null).Then(1).Else(0)), 0)
            });
            // statisticsData arrays come from joining xDates with the per-period rows. There is
            // one entry per xDates item, in xDates order, with zeros where no row has that Date.
            // The first row is used when several share a Date, and rows whose Date is not in
            // xDates are dropped.
            return new
            {
                result = new
                {
                    errorCount = result.Error,
                    spareCount = result.Spare,
                    count = result.Count,
                    countSingle = result.Single,
                    countBatch = result.Batch


                },
                statisticsData =
                new
                {
                    countSingle = data.Select(o => o.CountSingle).ToArray(),
                    countBatch = data.Select(o => o.CountBatch).ToArray(),
                    count = data.Select(o => o.Count).ToArray(),
                    errorCount = data.Select(o => o.ErrorCount).ToArray(),
                    spareCount = data.Select(o => o.SpareCount).ToArray()
                }

            };
        }

        /// <summary>
        /// Builds inbound statistics in hand-written MySQL over T_INTERFACE_RECORD rows with
        /// REQUEST_NO 'Received' and DIRECTION '0'. Timestamps are bucketed with the
        /// DATE_FORMAT/STR_TO_DATE pair from the Support part. The time range, the CHECK_SINGLE
        /// value and the daily window are spliced in as text by createTimeWhereQuery.
        /// </summary>
        public async Task<object> GetInRecordStatisticsByStock(DateTime requestTimeFrom, DateTime requestTimeTo, List<string> xDates, bool bAC, string statisticsType, TimeSpan pickTimeFrom, TimeSpan pickTimeTo)
        {
            var statistics = new List<RecordStatisticsData>(); //定义一个统计的列表
            // The inner query groups by period, REQUEST_NO, DIRECTION and RESULT. Because the
            // WHERE fixes REQUEST_NO and DIRECTION, each inner group is one RESULT value in one
            // period. The outer query counts those groups, so count and countBatch are the number
            // of distinct results per period, and ErrorCount is the number with no success.
            // Example: a period with result A (3 successes) and result B (0) gives count 2 and
            // ErrorCount 1. CountSingle and SpareCount are always 0.
            var query = "SELECT DATE,0 as Countsingle,count(1) as countBatch, count(1) as count, sum(case when success_count=0 then 1 else 0 end) as ErrorCount ,0 as SpareCount  from (" +
                    "SELECT STR_TO_DATE(DATE_FORMAT(r.REQUEST_TIME," + getDATEFORMATquery(statisticsType) + "),\"" + getSTRquery(statisticsType) + "\")  Date , sum(success) success_count ,count(1) count from T_INTERFACE_RECORD r " +
                    "where REQUEST_NO ='Received' and DIRECTION = '0'  " + createTimeWhereQuery(requestTimeFrom, requestTimeTo, bAC, pickTimeFrom, pickTimeTo) +
                    "group by  STR_TO_DATE(DATE_FORMAT(r.REQUEST_TIME," + getDATEFORMATquery(statisticsType) + "),\"" + getSTRquery(statisticsType) + "\")  ,r.REQUEST_NO,r.DIRECTION,r.RESULT" +
                    ") as a  group by DATE order by DATE ";
            // STR_TO_DATE yields a date, formatted here as yyyy-MM for months and yyyy-MM-dd
            // otherwise so it can be joined to xDates. Numeric columns are parsed from their text,
            // which accepts whichever numeric type the driver returns.
            statistics.AddRange(
                        (await _database.Query<dynamic>(query)).ToArray()
                    .Select(r => new RecordStatisticsData
                    {
                        Date = ((DateTime)r.DATE).ToString(statisticsType == "month" ? "yyyy-MM" : "yyyy-MM-dd"),
                        CountBatch = int.Parse(r.countBatch.ToString()),
                        CountSingle = int.Parse(r.Countsingle.ToString()),
                        Count = int.Parse(r.count.ToString()),
                        ErrorCount = int.Parse(r.ErrorCount.ToString()),
                        SpareCount = int.Parse(r.SpareCount.ToString())
                    })
                   );
            // Totals use the same inner grouping, restricted to periods listed in xDates; each
            // label has backslashes and single quotes doubled before being quoted into the IN
            // list. Here count is the sum of raw rows, not of groups, while Error is the number of
            // (period, result) groups with no success.
            var resultQuery = "SELECT 0 as Single,sum(case when success_count=0 then 1 else 0 end) as Error, 0 as Spare,  sum( count ) as count,0 as Batch from(" +
                   "SELECT STR_TO_DATE(DATE_FORMAT(r.REQUEST_TIME," + getDATEFORMATquery(statisticsType) + "),\"" + getSTRquery(statisticsType) + "\") Date , sum(success) success_count ,count(1) count  from T_INTERFACE_RECORD r " +
                   "where REQUEST_NO ='Received' and DIRECTION = '0'   " + createTimeWhereQuery(requestTimeFrom, requestTimeTo, bAC, pickTimeFrom, pickTimeTo) +
                   "and STR_TO_DATE(DATE_FORMAT(r.REQUEST_TIME," + getDATEFORMATquery(statisticsType) + "),\"" + getSTRquery(statisticsType) + "\") in ('" + string.Join("','", Array.ConvertAll(xDates.ToArray(), input => input?.Replace("\\", "\\\\").Replace("'", "''"))) + "') " +
                   "group by   STR_TO_DATE(DATE_FORMAT(r.REQUEST_TIME," + getDATEFORMATquery(statisticsType) + "),\"" + getSTRquery(statisticsType) + "\") ,r.REQUEST_NO,r.DIRECTION ,r.RESULT" +
                   ") as a   ";
            // An aggregate without GROUP BY returns a single row, which is read dynamically below.
            var result = (await _database.Query<dynamic>(resultQuery)).FirstOrDefault();
            // 收集数据
            var data = xDates.GroupJoin(statistics
                      , o => o
                      , n => n.Date
                      , (o, n) => n.Count() == 0 ?

                      new RecordStatisticsData
                      {
                          Date = o,
                          CountBatch = 0,
                          CountSingle = 0,
                          Count = 0,
                          ErrorCount = 0,
                          SpareCount = 0
                      }
                      : n.First());
            // Spare and single totals are fixed at 0, and countBatch repeats count.
            return new
            {
                result = new
                {

                    errorCount = result.Error,
                    spareCount = 0,
                    count = result.count,
                    countSingle = 0,
                    countBatch = result.count
                },
                statisticsData =
                new
                {
                    countSingle = data.Select(o => o.CountSingle).ToArray(),
                    countBatch = data.Select(o => o.CountBatch).ToArray(),
                    count = data.Select(o => o.Count).ToArray(),
                    errorCount = data.Select(o => o.ErrorCount).ToArray(),
                    spareCount = data.Select(o => o.SpareCount).ToArray()
                }

            };
        }
        /// <summary>
        /// 获取出库统计
        /// </summary>
        public async Task<object> GetOutRecordStatistics(DateTime requestTimeFrom, DateTime requestTimeTo, List<string> xDates,  bool bAC, string statisticsType, TimeSpan pickTimeFrom, TimeSpan pickTimeTo)
        {
            // Outbound counterpart of GetInRecordStatistics with identical aggregation; only the
            // row set differs, because it comes from GetOutRecordStatisticsSchema.
            var statistics = new List<RecordStatisticsData>();
            var schema = GetOutRecordStatisticsSchema(requestTimeFrom, requestTimeTo, bAC, statisticsType, pickTimeFrom, pickTimeTo);
            // 汇总
            if (statisticsType == "day")
            {
                statistics.AddRange(
                     (await schema.Select(r => new
                     {
                         Date = Function.DateFun(r.REQUEST_TIME, statisticsType, "yyyy-MM-dd"),
                         CountSingle = Function.Availability(Function.Case.When(r.SINGLE_FLAG == null).Then(1).Else(0)).Default(0).Sum(),
                         CountBatch = Function.Availability(Function.Case.When(r.SINGLE_FLAG != null).Then(1).Else(0)).Default(0).Sum(),
                         Count = Function.Count(r.ID),
                         ErrorCount = Function.Availability(Function.Case.When(r.RESULT == "Success").Then(1).Else(0)).Default(0).Sum(),
                         SpareCount = Function.Availability(Function.Case.When(r.RESULT == "WMSSpare").Then(1).Else(0)).Default(0).Sum()
                     }).GroupBy(r => r.Date).OrderBy(r => r.Date)).Select(r => new RecordStatisticsData
                     {
                         Date = r.Date,
                         CountBatch = r.CountBatch,
                         CountSingle = r.CountSingle,
                         Count = r.Count,
                         ErrorCount = r.Count - r.ErrorCount,
                         SpareCount = r.SpareCount
                     })
                    );
            }
            else
            {
                statistics.AddRange(
                     (await schema.Select(r => new
                     {
                         Date = Function.DateFun(r.REQUEST_TIME, statisticsType, "yyyy-MM-dd"),
                         CountSingle = Function.Availability(Function.Case.When(r.SINGLE_FLAG == null).Then(1).Else(0)).Default(0).Sum(),
                         CountBatch = Function.Availability(Function.Case.When(r.SINGLE_FLAG != null).Then(1).Else(0)).Default(0).Sum(),
                         Count = Function.Count(r.ID),
                         ErrorCount = Function.Availability(Function.Case.When(r.RESULT == "Success").Then(1).Else(0)).Default(0).Sum(),
                         SpareCount = Function.Availability(Function.Case.When(r.RESULT == "WMSSpare").Then(1).Else(0)).Default(0).Sum()
                     }).GroupBy(r => r.Date).OrderBy(r => r.Date)).Select(r => new RecordStatisticsData
                     {
                         Date = r.Date,
                         CountBatch = r.CountBatch,
                         CountSingle = r.CountSingle,
                         Count = r.Count,
                         ErrorCount = r.Count - r.ErrorCount,
                         SpareCount = r.SpareCount
                     })
                    );
            }


            // 收集数据
            var data = xDates.GroupJoin(statistics, o => o, n => n.Date, (o, n) => n.Count() == 0 ? new RecordStatisticsData
            {
                Date = o,
                CountBatch = 0,
                CountSingle = 0,
                Count = 0,
                ErrorCount = 0,
                SpareCount = 0
            } : n.First());

            // Totals use the same failure rule as the per-period rows (rows minus successes) over
            // the whole filtered range.
            var result = await schema.Single(r => new
            {
                Error = Function.Availability(Function.Count(r.ID) - Function.Availability(Function.Sum(Function.Case.When(r.RESULT == "Success").Then(1).Else(0)), 0), 0),
                Spare = Function.Availability(Function.Sum(Function.Case.When(r.RESULT == "WMSSpare").Then(1).Else(0)), 0),
                Count = Function.Count(r.ID),
                Single = Function.Availability(Function.Sum(Function.Case.When(r.SINGLE_FLAG == null).Then(1).Else(0)), 0),
                Batch = Function.Availability(Function.Sum(Function.Case.When(r.SINGLE_FLAG != null).Then(1).Else(0)), 0)
            });
            return new
            {
                result = new
                {
                    errorCount = result.Error,
                    spareCount = result.Spare,
                    count = result.Count,
                    countSingle = result.Single,
                    countBatch = result.Batch

                },
                statisticsData =
                new
                {
                    countSingle = data.Select(o => o.CountSingle).ToArray(),
                    countBatch = data.Select(o => o.CountBatch).ToArray(),
                    count = data.Select(o => o.Count).ToArray(),
                    errorCount = data.Select(o => o.ErrorCount).ToArray(),
                    spareCount = data.Select(o => o.SpareCount).ToArray()
                }

            };
        }

        /// <summary>
        /// Outbound counterpart of GetInRecordStatisticsByStock, over rows with DIRECTION '1' and
        /// REQUEST_NO other than 'Received'.
        /// </summary>
        public async Task<object> GetOutRecordStatisticsByStock(DateTime requestTimeFrom, DateTime requestTimeTo, List<string> xDates, bool bAC, string statisticsType, TimeSpan pickTimeFrom, TimeSpan pickTimeTo)
        {
            var statistics = new List<RecordStatisticsData>(); //定义一个统计的列表
            // Here REQUEST_NO varies, so each inner group is one request number and result in one
            // period, and the outer count is the number of such pairs. Example: in one period,
            // request R1 with 2 successes and R2 with none give count 2 and ErrorCount 1.
            var query = "SELECT DATE,0 as Countsingle,count(1) as countBatch,count(1) as count, sum(case when success_count=0 then 1 else 0 end) as ErrorCount ,0 as SpareCount  from (" +
                    "SELECT STR_TO_DATE(DATE_FORMAT(REQUEST_TIME," + getDATEFORMATquery(statisticsType) + "),\"" + getSTRquery(statisticsType) + "\") Date, sum(success) success_count   from T_INTERFACE_RECORD r " +
                    "where REQUEST_NO !='Received' and DIRECTION = '1' " + createTimeWhereQuery(requestTimeFrom, requestTimeTo, bAC, pickTimeFrom, pickTimeTo) +
                    "group by  STR_TO_DATE(DATE_FORMAT(REQUEST_TIME," + getDATEFORMATquery(statisticsType) + "),\"" + getSTRquery(statisticsType) + "\") ,r.REQUEST_NO,r.DIRECTION,r.RESULT" +
                    ") as a  group by DATE order by DATE ";
            statistics.AddRange(
                        (await _database.Query<dynamic>(query)).ToArray()
                    .Select(r => new RecordStatisticsData
                    {
                        Date = ((DateTime)r.DATE).ToString(statisticsType == "month" ? "yyyy-MM" : "yyyy-MM-dd"),
                        CountBatch = int.Parse(r.countBatch.ToString()),
                        CountSingle = int.Parse(r.Countsingle.ToString()),
                        Count = int.Parse(r.count.ToString()),
                        ErrorCount = int.Parse(r.ErrorCount.ToString()),
                        SpareCount = int.Parse(r.SpareCount.ToString())
                    })
                   );
            // Totals keep only periods listed in xDates. count sums the raw rows of every group,
            // while Error counts groups without any success.
            var resultQuery = "SELECT    0 as Single,sum(case when success_count=0 then 1 else 0 end) as Error, 0 as Spare,  sum( count ) as count,0 as Batch from(" +
                    "SELECT STR_TO_DATE(DATE_FORMAT(REQUEST_TIME," + getDATEFORMATquery(statisticsType) + "),\"" + getSTRquery(statisticsType) + "\") Date, sum(success) success_count , count(1) count from T_INTERFACE_RECORD r " +
                   "where REQUEST_NO !='Received' and DIRECTION = '1'  " + createTimeWhereQuery(requestTimeFrom, requestTimeTo, bAC, pickTimeFrom, pickTimeTo) +
                  "and STR_TO_DATE(DATE_FORMAT(REQUEST_TIME," + getDATEFORMATquery(statisticsType) + "),\"" + getSTRquery(statisticsType) + "\") in ('" + string.Join("','", Array.ConvertAll(xDates.ToArray(), input => input?.Replace("\\", "\\\\").Replace("'", "''"))) + "') " +
                   "  group by STR_TO_DATE(DATE_FORMAT(REQUEST_TIME," + getDATEFORMATquery(statisticsType) + "),\"" + getSTRquery(statisticsType) + "\"),r.REQUEST_NO,r.DIRECTION,r.RESULT" +
                   ") as a   ";
            var result = (await _database.Query<dynamic>(resultQuery)).FirstOrDefault();

            // 收集数据
            var data = xDates.GroupJoin(statistics
                      , o => o
                      , n => n.Date
                      , (o, n) => n.Count() == 0 ?

                      new RecordStatisticsData
                      {
                          Date = o,
                          CountBatch = 0,
                          CountSingle = 0,
                          Count = 0,
                          ErrorCount = 0,
                          SpareCount = 0
                      }
                      : n.First());
            // As on the inbound side, spare and single totals are 0 and countBatch equals count.
            return new
            {
                result = new
                {

                    errorCount = result.Error,
                    spareCount = 0,
                    count = result.count,
                    countSingle = 0,
                    countBatch = result.count
                },
                statisticsData =
                new
                {
                    countSingle = data.Select(o => o.CountSingle).ToArray(),
                    countBatch = data.Select(o => o.CountBatch).ToArray(),
                    count = data.Select(o => o.Count).ToArray(),
                    errorCount = data.Select(o => o.ErrorCount).ToArray(),
                    spareCount = data.Select(o => o.SpareCount).ToArray()
                }

            };
        }
        /// <summary>
        /// Selects the inbound row set: DIRECTION '0', or DIRECTION '1' with REQUEST_NO 'Received',
        /// requested within the inclusive time range. CHECK_SINGLE must be '1' when bAC is set and
        /// '0' otherwise.
        /// </summary>
        private ISchema<T_INTERFACE_RECORD> GetInRecordStatisticsSchema(DateTime requestTimeFrom, DateTime requestTimeTo, bool bAC, string statisticsType = "day", TimeSpan? pickTimeFrom = null, TimeSpan? pickTimeTo = null)
        {
            var schema = _database.From<T_INTERFACE_RECORD>();
            schema = schema
               .Where(r => r.DIRECTION == "0" || (r.DIRECTION == "1" && r.REQUEST_NO == "Received"))
               .Where(r => r.REQUEST_TIME >= requestTimeFrom && r.REQUEST_TIME <= requestTimeTo);
            // 根据统计条件来进行查询
            if (bAC)
            {
                // 自动上架
                schema = schema.Where(r => r.CHECK_SINGLE == "1");
            }
            else
            {
                // 人工上架
                schema = schema.Where(r => r.CHECK_SINGLE == "0");
            }
            // A time-of-day window is added only when both pick times are given and statisticsType
            // is day, week or month.
            if (pickTimeFrom != null && pickTimeTo != null)
            {
                switch (statisticsType)
                {
                    case "day":
                        // TimeSpan.ToString() gives zero-padded hh:mm:ss (8 h 5 min → "08:05:00"),
                        // so comparing it as text with the %H:%i:%s value orders like times; the
                        // window applies to every day in the range.
                        var strNow = pickTimeFrom.Value.ToString();

                        schema = schema.Where(r => Compare.GreaterThanOrEqual(Function.From(r.REQUEST_TIME, "%H:%i:%s"), strNow));
                        var strEnd = pickTimeTo.Value.ToString();

                        schema = schema.Where(r => Compare.LessThanOrEqual(Function.From(r.REQUEST_TIME, "%H:%i:%s"), strEnd));
                        break;
                    case "week":
                        // Window ends become seconds since Sunday 00:00, matching %w, where Sunday
                        // is 0. A start on Tuesday at 08:00 gives 2×86400 + 28800 = 201600.
                        var strNow_w = (Convert.ToInt32(pickTimeFrom.Value.TotalSeconds) + 86400 * (int)requestTimeFrom.DayOfWeek).ToString();
                        var strEnd_w = (Convert.ToInt32(pickTimeTo.Value.TotalSeconds) + 86400 * (int)requestTimeTo.DayOfWeek).ToString();
                        // 周日为0，开始晚于结束时时段跨过周末，取两段之并
                        var wrap_w = Convert.ToInt32(strNow_w) > Convert.ToInt32(strEnd_w);
                        // Without wrap, the two conditions require start ≤ t ≤ end; with wrap,
                        // each reduces to t ≥ start or t ≤ end. Example: Friday 18:00 (496800) to
                        // Monday 06:00 (108000) wraps, and keeps Friday evening, the weekend and
                        // Monday up to 06:00.
                        schema = schema.Where(r => (Function.From(r.REQUEST_TIME, "%w")) * 86400 + (Function.From(r.REQUEST_TIME, "%H")) * 3600 + (Function.From(r.REQUEST_TIME, "%i")) * 60 + (Function.From(r.REQUEST_TIME, "%s")) >= strNow_w || wrap_w && (Function.From(r.REQUEST_TIME, "%w")) * 86400 + (Function.From(r.REQUEST_TIME, "%H")) * 3600 + (Function.From(r.REQUEST_TIME, "%i")) * 60 + (Function.From(r.REQUEST_TIME, "%s")) <= strEnd_w);
                        schema = schema.Where(r => (Function.From(r.REQUEST_TIME, "%w")) * 86400 + (Function.From(r.REQUEST_TIME, "%H")) * 3600 + (Function.From(r.REQUEST_TIME, "%i")) * 60 + (Function.From(r.REQUEST_TIME, "%s")) <= strEnd_w || wrap_w && (Function.From(r.REQUEST_TIME, "%w")) * 86400 + (Function.From(r.REQUEST_TIME, "%H")) * 3600 + (Function.From(r.REQUEST_TIME, "%i")) * 60 + (Function.From(r.REQUEST_TIME, "%s")) >= strNow_w);
                        break;
                    case "month":
                        // Compares day-of-month plus time as zero-padded text. A start on the 3rd
                        // with pick time 08:00:00 gives "03 08:00:00", which excludes rows falling
                        // earlier in their month than that day and time; the end bound works the
                        // same way with requestTimeTo.
                        schema = schema.Where(r => Function.From(r.REQUEST_TIME, "%d %H:%i:%s") >= requestTimeFrom.ToString("dd ") + pickTimeFrom.Value.ToString());
                        schema = schema.Where(r => Function.From(r.REQUEST_TIME, "%d %H:%i:%s") <= requestTimeTo.ToString("dd ") + pickTimeTo.Value.ToString());
                        break;
                }
            }

            return schema;
        }
        /// <summary>
        /// Selects the outbound row set: DIRECTION '1' with any REQUEST_NO except 'Received', so it
        /// never overlaps the inbound set; its CHECK_SINGLE and time-window rules match
        /// GetInRecordStatisticsSchema.
        /// </summary>
        private ISchema<T_INTERFACE_RECORD> GetOutRecordStatisticsSchema(DateTime requestTimeFrom, DateTime requestTimeTo, bool bAC, string statisticsType = "day", TimeSpan? pickTimeFrom = null, TimeSpan? pickTimeTo = null)
        {
            var schema = _database.From<T_INTERFACE_RECORD>();
            schema = schema
               .Where(r => r.DIRECTION == "1" && r.REQUEST_NO != "Received")
               .Where(r => r.REQUEST_TIME >= requestTimeFrom && r.REQUEST_TIME <= requestTimeTo);
            // 根据统计条件来进行查询
            if (bAC)
            {
                // 自动上架
                schema = schema.Where(r => r.CHECK_SINGLE == "1");
            }
            else
            {
                // 人工上架
                schema = schema.Where(r => r.CHECK_SINGLE == "0");
            }
            if (pickTimeFrom != null && pickTimeTo != null)
            {
                switch (statisticsType)
                {
                    case "day":
                        var strNow = pickTimeFrom.Value.ToString();

                        schema = schema.Where(r => Compare.GreaterThanOrEqual(Function.From(r.REQUEST_TIME, "%H:%i:%s"), strNow));
                        var strEnd = pickTimeTo.Value.ToString();

                        schema = schema.Where(r => Compare.LessThanOrEqual(Function.From(r.REQUEST_TIME, "%H:%i:%s"), strEnd));
                        break;
                    case "week":
                        // Uses the same seconds-since-Sunday encoding and wrap handling as the
                        // inbound schema.
                        var strNow_w = (Convert.ToInt32(pickTimeFrom.Value.TotalSeconds) + 86400 * (int)requestTimeFrom.DayOfWeek).ToString();
                        var strEnd_w = (Convert.ToInt32(pickTimeTo.Value.TotalSeconds) + 86400 * (int)requestTimeTo.DayOfWeek).ToString();
                        // 周日为0，开始晚于结束时时段跨过周末，取两段之并
                        var wrap_w = Convert.ToInt32(strNow_w) > Convert.ToInt32(strEnd_w);
                        schema = schema.Where(r => (Function.From(r.REQUEST_TIME, "%w")) * 86400 + (Function.From(r.REQUEST_TIME, "%H")) * 3600 + (Function.From(r.REQUEST_TIME, "%i")) * 60 + (Function.From(r.REQUEST_TIME, "%s")) >= strNow_w || wrap_w && (Function.From(r.REQUEST_TIME, "%w")) * 86400 + (Function.From(r.REQUEST_TIME, "%H")) * 3600 + (Function.From(r.REQUEST_TIME, "%i")) * 60 + (Function.From(r.REQUEST_TIME, "%s")) <= strEnd_w);
                        schema = schema.Where(r => (Function.From(r.REQUEST_TIME, "%w")) * 86400 + (Function.From(r.REQUEST_TIME, "%H")) * 3600 + (Function.From(r.REQUEST_TIME, "%i")) * 60 + (Function.From(r.REQUEST_TIME, "%s")) <= strEnd_w || wrap_w && (Function.From(r.REQUEST_TIME, "%w")) * 86400 + (Function.From(r.REQUEST_TIME, "%H")) * 3600 + (Function.From(r.REQUEST_TIME, "%i")) * 60 + (Function.From(r.REQUEST_TIME, "%s")) >= strNow_w);
                        break;
                    case "month":
                        schema = schema.Where(r => Function.From(r.REQUEST_TIME, "%d %H:%i:%s") >= requestTimeFrom.ToString("dd ") + pickTimeFrom.Value.ToString());
                        schema = schema.Where(r => Function.From(r.REQUEST_TIME, "%d %H:%i:%s") <= requestTimeTo.ToString("dd ") + pickTimeTo.Value.ToString());
                        break;
                }
            }

            return schema;
        }
        #endregion

        #region errfeedback
        /// <summary>
        /// 获取erroFeedback record列表
        /// </summary>
        public async Task<IEnumerable<ErrFeedback>> GetErrfeedbackList(string method, string requestNo, string barcode, string[] result, DateTime? beginTimeFrom, DateTime? beginTimeTo, DateTime? endTimeFrom, DateTime? endTimeTo, string sort, int? offset, int? limit)
        {
            // Oldest first: START_TIME then ID ascending, added after the caller's sort. The
            // filters come from GetErrFeedbackSchema in the Support part.
            return _mapper.Map<IEnumerable<ErrFeedback>>(await GetErrFeedbackSchema(method, requestNo, barcode, result, beginTimeFrom, beginTimeTo, endTimeFrom, endTimeTo).Sort<T_ERROR_FEEDBACK, ErrFeedback>(sort, _mapper).OrderBy(r => r.START_TIME, Order.Asc).OrderBy(r => r.ID, Order.Asc).Page(offset, limit).Select());
        }

        /// <summary>
        /// 获取erro record数量
        /// </summary>
        public async Task<int> GetErrfeedbackCount(string method, string requestNo, string barcode, string[] result, DateTime? beginTimeFrom, DateTime? beginTimeTo, DateTime? endTimeFrom, DateTime? endTimeTo)
        {
            // Runs COUNT(ID) over the same filters as GetErrfeedbackList, so paging totals match
            // the list.
            return (await GetErrFeedbackSchema(method, requestNo, barcode, result, beginTimeFrom, beginTimeTo, endTimeFrom, endTimeTo).Single(r => new
            {
                Count = Function.Count(r.ID)
            })).Count;
        }
        #endregion
    }
}
