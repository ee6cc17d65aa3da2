/*
 * Builds chart series of inbound pallet counts from V_RECORD. Records of type Infeed whose
 * BEGIN_TIME falls in the range are grouped in the database by day, week or month, and optionally
 * by goods name. Each distinct series name then gets an array aligned with xDates, holding the
 * count for each requested bucket and 0 where none matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Mirodor.Infrastructure.Database.Repository;
using AutoMapper;
using System.Data;
using System.Data.Common;
using Mirodor.Infrastructure.Utilities;
using Mirodor.Infrastructure.Database;

namespace Mirodor.Application.Query.Implements
{
    public sealed partial class RecordService : IRecordService
    {

        public async Task<IEnumerable<RecordStatisticsData>> GetInfeedCountStatisticsByTime(DateTime requestTimeFrom, DateTime requestTimeTo, List<string> xDates, string statisticsType = "day", bool AutoGroupByGoods = false)
        {
            // The read uses ReadUncommitted, so rows from transactions that have not yet committed
            // can be counted.
            var query = _database.From<V_RECORD>().Lock(Lock.ReadUncommitted);
            // Both ends of the time range are inclusive.
            query = query.Where(r => r.BEGIN_TIME >= requestTimeFrom && r.BEGIN_TIME <= requestTimeTo).Where(r => r.RECORD_TYPE == "Infeed");

            // Any statisticsType other than day, week or month adds no grouping and leaves
            // infeedCounts null, and enumerating it below then throws NullReferenceException.
            if (statisticsType == "day")
            {
                query = query.GroupBy(r => r.BEGIN_DATE);
            }
            else if (statisticsType == "week")
            {
                query = query.GroupBy(r => r.BEGIN_WEEK);
            }
            else if (statisticsType == "month")
            {
                query = query.GroupBy(r => r.BEGIN_MONTH);
            }

            if (AutoGroupByGoods)
            {
                // This grouping is added after the time grouping, so each count is per bucket and
                // goods name.
                query = query.GroupBy(r => r.GOODS_NAME);
            }

            IEnumerable<dynamic> infeedCounts = null;

            if (AutoGroupByGoods)
            {
                if (statisticsType == "day")
                {
                    var rr = await query.Select(r => new { name = r.BEGIN_DATE, GOODS_NAME = r.GOODS_NAME, value = Function.Count(r.BEGIN_DATE) });
                    // Each goods name becomes its own series: goods X produces the series
                    // "X入库托盘数".
                    infeedCounts = rr.Select(r => new { name = r.name, type = $"{r.GOODS_NAME}入库托盘数", value = r.value });
                }
                else if (statisticsType == "week")
                {
                    var rr = await query.Select(r => new { name = r.BEGIN_WEEK, GOODS_NAME = r.GOODS_NAME, value = Function.Count(r.BEGIN_WEEK) });
                    infeedCounts = rr.Select(r => new { name = r.name, type = $"{r.GOODS_NAME}入库托盘数", value = r.value });
                }
                else if (statisticsType == "month")
                {
                    var rr = await query.Select(r => new { name = r.BEGIN_MONTH, GOODS_NAME = r.GOODS_NAME, value = Function.Count(r.BEGIN_MONTH) });
                    infeedCounts = rr.Select(r => new { name = r.name, type = $"{r.GOODS_NAME}入库托盘数", value = r.value });
                }
            }
            else
            {
                if (statisticsType == "day")
                {
                    var rr = await query.Select(r => new { name = r.BEGIN_DATE, value = Function.Count(r.BEGIN_DATE) });
                    // Without goods grouping, every count falls into the single series "入库托盘数".
                    infeedCounts = rr.Select(r => new { name = r.name, type = "入库托盘数", value = r.value });
                }
                else if (statisticsType == "week")
                {
                    var rr = await query.Select(r => new { name = r.BEGIN_WEEK, value = Function.Count(r.BEGIN_WEEK) });
                    infeedCounts = rr.Select(r => new { name = r.name, type = "入库托盘数", value = r.value });
                }
                else if (statisticsType == "month")
                {
                    var rr = await query.Select(r => new { name = r.BEGIN_MONTH, value = Function.Count(r.BEGIN_MONTH) });
                    infeedCounts = rr.Select(r => new { name = r.name, type = "入库托盘数", value = r.value });
                }
            }


            var xBarData = new List<RecordStatisticsData>();
            foreach (var n in infeedCounts)
            {
                // A series is built the first time its name appears; later rows with the same name
                // skip this block.
                if (xBarData.Where(x => x.Name == n.type).Count() == 0)
                {
                    var xTemp = new RecordStatisticsData();
                    xTemp.Name = n.type;
                    xTemp.Data = new int[xDates.Count];
                    for (int i = 0; i < xDates.Count; i++)
                    {
                        // Buckets are matched by comparing each row's name with xDates[i], and
                        // positions with no match keep 0. With xDates [d1, d2, d3] and counts only
                        // at d2, the series is [0, n, 0].
                        var data = infeedCounts.Where(r => r.type == n.type && r.name == xDates[i]);
                        if (data.Count() > 0)
                        {
                            if (data.First().value != null)
                            {
                                // A null count leaves 0. Convert.ToInt32 turns the count into an
                                // int whatever numeric type it arrives as.
                                xTemp.Data[i] = Convert.ToInt32(data.First().value);
                            }
                        }
                    }
                    xBarData.Add(xTemp);
                }
            }
            return xBarData;
        }

    }
}
