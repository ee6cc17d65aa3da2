/*
 * Sums inbound ("Infeed") quantities from V_RECORD_LIST per day, week or month, optionally split
 * by goods name, and reshapes them into chart series aligned to a caller-supplied list of period
 * labels. The database query does the grouping and summing. An in-memory loop then turns the flat
 * (period, label, sum) rows into one RecordStatisticsData per label, whose Data array has one slot
 * per xDates entry. RecordStatistics in RecordService.cs calls it for the inbound side when
 * quantities are requested.
 */
using AutoMapper;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Application.Query.Mapping;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Mirodor.Infrastructure.Soap;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Implements
{
    public sealed partial class RecordService : IRecordService
    {
        /// <summary>
        /// Callers must pass statisticsType as day, week or month; any other value leaves data null
        /// when the loop below reaches it.
        /// </summary>
        public async Task<List<RecordStatisticsData>> GetRecordStatisticsDataAsync(DateTime requestTimeFrom, DateTime requestTimeTo, string statisticsType, bool bAC, List<string> xDates)
        {
            var retVal = new List<RecordStatisticsData>();

            // Both time bounds are inclusive, and rows with GOODS_ID 5 or 9 are left out of every
            // series.
            var queryData = _database.From<V_RECORD_LIST>().Lock(Lock.TABLOCK)
                        .Where(r => r.BEGIN_TIME >= requestTimeFrom
                        && r.BEGIN_TIME <= requestTimeTo)
                        .Where(r => r.RECORD_TYPE == "Infeed")
                        .Where(r => r.GOODS_ID != 5 && r.GOODS_ID != 9);
            if (statisticsType == "day")
            {
                queryData = queryData.GroupBy(r => r.BEGIN_DATE);
            }
            else if (statisticsType == "week")
            {
                queryData = queryData.GroupBy(r => r.BEGIN_WEEK);
            }
            else if (statisticsType == "month")
            {
                queryData = queryData.GroupBy(r => r.BEGIN_MONTH);
            }

            // With bAC the goods name becomes a second grouping key after the period, so each
            // result row sums one goods item in one period.
            if (bAC)
            {
                queryData = queryData.GroupBy(r => r.GOODS_NAME);
            }

            IEnumerable<dynamic> data = null;

            if (!bAC)
            {
                switch (statisticsType)
                {
                    case "week":
                        data = (await queryData.Select(r => new { name = r.BEGIN_WEEK, value = Function.Sum(r.QTY) })).Select(r => new { name = r.name, type = "入库EA", value = r.value });
                        break;
                    case "month":
                        data = (await queryData.Select(r => new { name = r.BEGIN_MONTH, value = Function.Sum(r.QTY) })).Select(r => new { name = r.name, type = "入库EA", value = r.value });
                        break;
                    case "day":
                        data = (await queryData.Select(r => new { name = r.BEGIN_DATE, value = Function.Sum(r.QTY) })).Select(r => new { name = r.name, type = "入库EA", value = r.value });
                        break;
                    default:
                        break;
                }

            }
            else
            {
                switch (statisticsType)
                {
                    case "week":
                        data = (await queryData.Select(r => new { name = r.BEGIN_WEEK, GOODS_NAME = r.GOODS_NAME, value = Function.Sum(r.QTY) })).Select(r => new { name = r.name, type = $"{r.GOODS_NAME}入库EA", value = r.value });
                        break;
                    case "month":
                        data = (await queryData.Select(r => new { name = r.BEGIN_MONTH, GOODS_NAME = r.GOODS_NAME, value = Function.Sum(r.QTY) })).Select(r => new { name = r.name, type = $"{r.GOODS_NAME}入库EA", value = r.value });
                        break;
                    case "day":
                        data = (await queryData.Select(r => new { name = r.BEGIN_DATE, GOODS_NAME = r.GOODS_NAME, value = Function.Sum(r.QTY) })).Select(r => new { name = r.name, type = $"{r.GOODS_NAME}入库EA", value = r.value });
                        break;
                    default:
                        break;
                }
            }

            // The first row seen for each label creates its series and later rows with that label
            // are skipped; each slot is then filled by searching data for the matching label and
            // period. For xDates [a, b, c] and rows (a, 5) and (c, 2) under one label, Data
            // becomes [5, 0, 2]. Periods missing from xDates never show up, and null sums stay 0.
            foreach (var n in data)
            {
                if (retVal.Where(r => r.Name == n.type).Count() == 0)
                {

                    var result = new RecordStatisticsData();
                    result.Name = n.type;
                    result.Data = new int[xDates.Count];
                    for (var i = 0; i < xDates.Count; i++)
                    {
                        var value = data.Where(r => r.type == n.type && r.name == xDates[i]);
                        if (value.Count() > 0)
                        {
                            // A sum beyond int range makes Convert.ToInt32 throw
                            // OverflowException.
                            if (value.First().value != null)
                                result.Data[i] = Convert.ToInt32(value.First().value);
                        }
                    }
                    retVal.Add(result);
                }
            }
            return retVal;
        }
    }
}
