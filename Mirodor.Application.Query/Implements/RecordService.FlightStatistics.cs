/*
 * Counts flight records from V_RECORD per time bucket and per ARR_DEPT category for charting. The
 * query returns each record's flight time formatted with timeFormat, together with its category.
 * Grouping, the optional pick-time filter and filling in every bucket for every requested category
 * all happen in memory. The result has one row per requested category and bucket, with 0 where
 * nothing matched, ordered by bucket text.
 */
using AutoMapper;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Implements
{
    public sealed partial class RecordService : IRecordService
    {
        #region 統計數據
        public async Task<object> GetStatistics(DateTime requestTimeFrom, DateTime requestTimeTo, List<string> xDates, bool bAC, string statisticsType, TimeSpan pickTimeFrom, TimeSpan pickTimeTo)
        {
            //根據傳遞上來的時間資訊，建立時間格式化字串
            var timeFormat = string.Empty;
            // Values "1", "2" and "3" select day, week and month buckets. Any other value leaves
            // timeFormat empty.
            switch (statisticsType)
            {
                //以日為單位的資料
                case "1":
                    timeFormat = "%Y-%m-%d";
                    break;
                //以週為單位的資料
                case "2":
                    timeFormat = "%Y-%u";
                    break;
                //以月為單位的資料
                case "3":
                    timeFormat = "%Y-%m";
                    break;
            }

            //初始化最終回傳的數據
            var result = new List<RecordStatisticsData>();

            //取得查詢來源的DbContext
            var setDbContext = Schema.Get<V_RECORD>();

            //因為是統計既有的資料，因此排除掉不要的類型
            setDbContext = setDbContext.Where(x => x.ARR_DEPT != "AC" && x.ARR_DEPT != null && x.ARR_DEPT != "#N/A" && x.ARR_DEPT != "N/A");

            //加入開始的時間範圍
            if (requestTimeFrom != new DateTime(1970, 1, 1, 8, 0, 0))
            {
                // When requestTimeFrom equals the value in the condition, no lower bound is
                // applied and only the upper bound filters.
                setDbContext = setDbContext.Where(x => x.FLIGHT_TIME >= requestTimeFrom);
            }

            //加入結束的時間範圍
            setDbContext = setDbContext.Where(x => x.FLIGHT_TIME <= requestTimeTo);

            //依據時間分組
            var setDbContextResult = await setDbContext.Select(x => new
            {
                timeSelect = x.FLIGHT_TIME.Value.ToString(timeFormat),
                xDate = x.ARR_DEPT
            });

            //確定實際查詢出來的xDate類型，用以剔除TBS原有的查詢條件
            if (xDates == null || xDates.Count == 0)
            {
                // With no categories requested, four default codes are used. Only the requested
                // categories appear in the result; records in other categories are grouped but
                // then dropped.
                xDates = new List<string>()
                {
                    "DC",
                    "DL",
                    "LC",
                    "LL"
                };
            }

            //統計數據。如果不為PickTime統計就不篩選特定上下游架次
            var baseResult = new List<dynamic>();
            if (!bAC)
            {
                var setDt = setDbContextResult.GroupBy(x => new { x.timeSelect, x.xDate },
                    (key, TG) => new
                    {
                        timeSelect = key.timeSelect,
                        xDate = key.xDate,
                        value = TG?.Count() ?? 0
                    });

                baseResult = new List<dynamic>(setDt);
            }
            else
            {
                // With bAC set, a bucket is kept only when its parsed time of day t satisfies
                // pickTimeTo < t <= pickTimeFrom. For example, with To 06:00 and From 18:00, a
                // bucket at 12:00 is kept and one at 06:00 is dropped.
                var setDt = setDbContextResult.GroupBy(x => new { x.timeSelect, x.xDate },
                    (key, TG) => new
                    {
                        timeSelect = key.timeSelect,
                        xDate = key.xDate,
                        value = TG?.Count() ?? 0
                    }).Where(result => 0 <= (pickTimeFrom - DateTime.Parse(result.timeSelect).TimeOfDay).TotalSeconds && 0 > (pickTimeTo - DateTime.Parse(result.timeSelect).TimeOfDay).TotalSeconds);
                baseResult = new List<dynamic>(setDt);
            }

            //處理統計資料，將特殊類型的值剔除
            foreach (var xdateType in xDates)
            {
                // Every bucket seen in any category is emitted for every requested category. If
                // buckets A and B exist but DC has records only in A, the result holds DC:A=n and
                // DC:B=0.
                foreach (var timeType in baseResult.Select(x => x.timeSelect).Distinct())
                {
                    var stackData = baseResult.Where(x => x.xDate == xdateType && x.timeSelect == timeType);
                    // Grouping by bucket and category makes each pair unique, so this sum covers
                    // at most one group.
                    var totalCount = stackData.Sum(x => (int)x.value);

                    result.Add(new()
                    {
                        timeSelect = timeType,
                        xDate = xdateType,
                        value = totalCount
                    });
                }
            }

            // Buckets are ordered as strings, so their text form decides the order.
            return result.OrderBy(x => x.timeSelect);
        }

        public partial class RecordStatisticsData
        {
            /// <summary>
            /// timeSelect holds the bucket text, xDate the category, and value the number of
            /// records.
            /// </summary>
            public string timeSelect { get; set; }
            public string xDate { get; set; }
            public int value { get; set; }
        }
        #endregion
    }
}
