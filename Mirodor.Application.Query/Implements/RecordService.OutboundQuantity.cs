/*
 * Sums outbound quantities (QTY of ApplyOut and PalletOut rows in V_RECORD_LIST, excluding
 * GOODS_ID 5 and 9) per day, week or month, optionally per goods name, and pivots them into chart
 * series aligned to xDates. It has the same shape as the inbound quantity method: a grouped query
 * first, then one RecordStatisticsData per distinct label with a Data slot per period. It is an
 * overload of RecordStatistics. The five-argument call in RecordService.cs that passes a
 * List<string> as the last argument binds here, while the overload that takes a string as its last
 * argument is the chart dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Application.Query.Implements
{
    public sealed partial class RecordService : IRecordService
    {
        /// <summary>
        /// statisticsType must be day, week or month; other values leave data null when the loop
        /// below reaches it.
        /// </summary>
        public async Task<IEnumerable<RecordStatisticsData>> RecordStatistics(DateTime requestTimeFrom, DateTime requestTimeTo, string statisticsType, bool bAC,List<string> xDates)
        {
            var q = this._database.From<V_RECORD_LIST>().Lock(Lock.ReadUncommitted)
                .Where((r) => r.BEGIN_TIME >= requestTimeFrom && r.BEGIN_TIME <= requestTimeTo)
                .Where((r) => r.RECORD_TYPE == "ApplyOut" || r.RECORD_TYPE == "PalletOut")
                .Where((r) => r.GOODS_ID != 5 && r.GOODS_ID != 9);
            // The period column chosen here must match the column selected as name in the switch
            // below, or the grouping and the projected period would disagree.
            if (statisticsType == "day")
            {
                q = q.GroupBy(r => r.BEGIN_DATE);
            }
            else if (statisticsType == "week")
            {
                q = q.GroupBy(r => r.BEGIN_WEEK);
            }
            else if (statisticsType == "month")
            {

                q = q.GroupBy(r => r.BEGIN_MONTH);
            }
            // Grouping by goods name comes after the period key, so each result row is one goods
            // item in one period.
            if (bAC)
            {
                q = q.GroupBy(r => r.GOODS_NAME);
            }
            IEnumerable<dynamic> data = null;
            if (!bAC)
            {
                switch (statisticsType)
                {
                    case "week":
                        {
                            var data1 = await q.Select(r => new { name = r.BEGIN_WEEK, value = Function.Sum(r.QTY) });
                            data = data1.Select(r => new { name = r.name, type = "出库EA", value = r.value });
                        }
                        break;
                    case "month":
                        {
                            var data1 = await q.Select(r => new { name = r.BEGIN_MONTH, value = Function.Sum(r.QTY) });
                            data = data1.Select(r => new { name = r.name, type = "出库EA", value = r.value });
                        }
                        break;
                    case "day":
                        {
                            var data1 = await q.Select(r => new { name = r.BEGIN_DATE, value = Function.Sum(r.QTY) });
                            data = data1.Select(r => new { name = r.name, type = "出库EA", value = r.value });
                        }
                        break;
                }

            }
            else
            {
                // Per-goods labels are the goods name followed by the same suffix used above, so
                // each goods item gets its own series.
                switch (statisticsType)
                {
                    case "day":
                        {
                            var data1 = await q.Select(r => new { name = r.BEGIN_DATE, GOODS_NAME = r.GOODS_NAME, value = Function.Sum(r.QTY) });
                            data = data1.Select(r => new { name = r.name, type = string.Format("{0}出库EA", r.GOODS_NAME), value = r.value });
                            break;
                        }
                    case "week":
                        {
                            var data1 = await q.Select(r => new { name = r.BEGIN_WEEK, GOODS_NAME = r.GOODS_NAME, value = Function.Sum(r.QTY) });
                            data = data1.Select(r => new { name = r.name, type = string.Format("{0}出库EA", r.GOODS_NAME), value = r.value });
                            break;
                        }
                    case "month":
                        {
                            var data1 = await q.Select(r => new { name = r.BEGIN_MONTH, GOODS_NAME = r.GOODS_NAME, value = Function.Sum(r.QTY) });
                            data = data1.Select(r => new { name = r.name, type = string.Format("{0}出库EA", r.GOODS_NAME), value = r.value });
                            break;
                        }
                }
            }
            var xBarData = new List<RecordStatisticsData>();
            // One series is built per distinct label. Later rows with an already-seen label are
            // skipped, because the slot search below picks up their values.
            foreach (var n in data)
            {
                if (xBarData.Where(i => i.Name == n.type).Count() == 0)
                {
                    RecordStatisticsData recordStatisticsData = new RecordStatisticsData();
                    recordStatisticsData.Name = n.type;
                    recordStatisticsData.Data = new int[xDates.Count];
                    for (var i = 0; i < xDates.Count; i++)
                    {
                        // Slot i takes the first row whose label and period match xDates[i]. With
                        // xDates [a, b, c] and a single row (b, 7), Data is [0, 7, 0].
                        var sValues = data.Where(m => m.type == n.type && m.name == xDates[i]);
                        if (sValues.Count() > 0)
                        {
                            if (sValues.First().value != null)
                            {
                                // Convert.ToInt32 throws OverflowException if a sum exceeds int
                                // range; null sums leave the slot at 0.
                                recordStatisticsData.Data[i] = Convert.ToInt32(sValues.First().value);
                            }
                        }
                    }
                    xBarData.Add(recordStatisticsData);
                }

            }
            return xBarData;
        }
    }
}
