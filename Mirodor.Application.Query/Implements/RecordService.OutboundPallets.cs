/*
 * Counts outbound records (ApplyOut or PalletOut) in V_RECORD per day, week or month, optionally
 * per goods name, and shapes the counts into chart series keyed by label and aligned to xDates.
 * One grouped query yields (period, label, count) rows. The loop then builds one
 * RecordStatisticsData per distinct label, with Data holding one count per xDates entry and 0
 * where a period has no row. The list is returned typed as object, so RecordStatistics in
 * RecordService.cs casts it back to List<RecordStatisticsData>. Unlike the quantity variants, it
 * counts rows instead of summing QTY and applies no GOODS_ID exclusion.
 */
using AutoMapper;

using Mirodor.Application.Query.Interfaces;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Mirodor.Infrastructure.Utilities.Extension;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Implements {
    public sealed partial class RecordService : IRecordService {
        /// <summary>
        /// isGroup selects the per-goods split. statisticsType must be day, week or month, because
        /// the switches below have no default and would leave outboundCounts null.
        /// </summary>
        private async Task<object> OutboundStatistics(DateTime requestTimeFrom, DateTime requestTimeTo, List<string> xDates, string statisticsType, bool isGroup) {
            // Request times are matched inclusively at both ends.
            var schema = _database.From<V_RECORD>().Lock(Lock.NoLock)
                .Where(r => r.BEGIN_TIME >= requestTimeFrom && r.BEGIN_TIME <= requestTimeTo)
                .Where(r => r.RECORD_TYPE == "ApplyOut" || r.RECORD_TYPE == "PalletOut");

            // 2022-12-08 在一个查询中实现了日期和品名的两级分组，取消了以前分两次查询总数再组装处理的机制
            if (statisticsType == "day") {
                schema = schema.GroupBy(r => r.BEGIN_DATE);
            } else if (statisticsType == "week") {
                schema = schema.GroupBy(r => r.BEGIN_WEEK);
            } else if (statisticsType == "month") {
                schema = schema.GroupBy(r => r.BEGIN_MONTH);
            }
            // The goods name is added as the second grouping key, after the period key chosen
            // above.
            if (isGroup) {
                schema = schema.GroupBy(r => r.GOODS_NAME);
            }

            IEnumerable<dynamic> outboundCounts = null;

            if (!isGroup) {
                switch (statisticsType) {
                    case "day":
                        // Counting the period column counts every row in the group; the label is
                        // the fixed outbound-pallet text.
                        outboundCounts = (await schema.Select(r => new { name = r.BEGIN_DATE, value = Function.Count(r.BEGIN_DATE) })).Select(r => {
                            return new {
                                name = r.name,
                                type = "出库托盘数",
                                value = r.value
                            };
                        });
                        break;

                    case "week":
                        outboundCounts = (await schema.Select(r => new { name = r.BEGIN_WEEK, value = Function.Count(r.BEGIN_WEEK) })).Select(r => {
                            return new {
                                name = r.name,
                                type = "出库托盘数",
                                value = r.value
                            };
                        });
                        break;

                    case "month":
                        outboundCounts = (await schema.Select(r => new { name = r.BEGIN_MONTH, value = Function.Count(r.BEGIN_MONTH) })).Select(r => {
                            return new {
                                name = r.name,
                                type = "出库托盘数",
                                value = r.value
                            };
                        });
                        break;
                }
            } else {
                switch (statisticsType) {
                    case "day":
                        // Per-goods labels put the goods name in front of the same suffix, so each
                        // goods item becomes its own series.
                        outboundCounts = (await schema.Select(r => new { name = r.BEGIN_DATE, GOODS_NAME = r.GOODS_NAME, value = Function.Count(r.BEGIN_DATE) })).Select(r => {
                            return new {
                                name = r.name,
                                type = $"{r.GOODS_NAME}出库托盘数",
                                value = r.value
                            };
                        });
                        break;

                    case "week":
                        outboundCounts = (await schema.Select(r => new { name = r.BEGIN_WEEK, GOODS_NAME = r.GOODS_NAME, value = Function.Count(r.BEGIN_WEEK) })).Select(r => {
                            return new {
                                name = r.name,
                                type = $"{r.GOODS_NAME}出库托盘数",
                                value = r.value
                            };
                        });
                        break;

                    case "month":
                        outboundCounts = (await schema.Select(r => new { name = r.BEGIN_MONTH, GOODS_NAME = r.GOODS_NAME, value = Function.Count(r.BEGIN_MONTH) })).Select(r => {
                            return new {
                                name = r.name,
                                type = $"{r.GOODS_NAME}出库托盘数",
                                value = r.value
                            };
                        });
                        break;
                }
            }

            List<RecordStatisticsData> xBarData = new();
            // Each label's series is built once, on its first row. For every xDates slot the whole
            // result is searched again for that label and period, so the work grows with labels ×
            // periods × rows.
            foreach (var n in outboundCounts) {
                if (xBarData.Where(r => r.Name == n.type).Count() == 0) {
                    RecordStatisticsData item = new() {
                        Name = n.type,
                        Data = new int[xDates.Count]
                    };
                    // Example: xDates [a, b] with rows (a, 4) and (b, 1) for one label gives Data
                    // [4, 1]; a row for a period not in xDates is dropped.
                    for (int i = 0; i < xDates.Count; i++) {
                        IEnumerable<dynamic> items = outboundCounts.Where(r => r.type == n.type && r.name == xDates[i]);
                        if (items.Count() > 0) {
                            // Null counts leave the slot at 0, and Convert.ToInt32 throws
                            // OverflowException on a count beyond int range.
                            if (items.First().value != null) {
                                item.Data[i] = Convert.ToInt32(items.First().value);
                            }
                        }
                    }
                    xBarData.Add(item);
                }
            }
            return xBarData;
        }
    }
}
