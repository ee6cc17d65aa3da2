/*
 * Counts stock pallets per goods name, or per goods status plus name when bQC is set, for a
 * chart-style result. StockPalletStatistics queries the storage view without locking, leaves out
 * one area and two goods ids, and groups rows by barcode. It tallies those rows into PreData
 * entries, then copies each entry into a StockStatisticsData series. The result pairs one
 * timestamp, used as the only X value, with those series.
 */
using Mirodor.Application.Query.Interfaces;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Implements;

public sealed partial class StatisticsService : IStatisticsService
{
    public async Task<object> StockPalletStatistics(bool bQC)
    {
        // The X axis holds a single label, the local time of the call, so each series carries
        // exactly one value.
        List<string> xDates = new();
        xDates.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

        // Grouping by STOCK_BARCODE together with the name makes each returned row one barcode
        // within a name group, which is what the later counts tally.
        var stockSchema = _database.From<V_STORAGE_LIST>()
            .Lock(Lock.NoLock)
            .Where(r => r.AREA_ID != 300000)
            .Where(r => r.GOODS_ID != 5 && r.GOODS_ID != 9)
            .GroupBy(r => r.STOCK_BARCODE)
            .GroupBy(r => r.GOODS_NAME)
            .OrderBy(r => r.GOODS_NAME);

        if (bQC)
        {
            // Adding status to both the grouping and the ordering splits each goods name by
            // status.
            stockSchema = stockSchema.GroupBy(r => r.GOODS_STATUS);
            stockSchema = stockSchema.OrderBy(r => r.GOODS_STATUS);
        }

        Object stockData;
        if (bQC)
        {
            var preStockData = await stockSchema.Select(r => new { r.GOODS_STATUS, r.GOODS_NAME });

            List<PreData> preDataList = new();

            foreach (var item in preStockData)
            {
                // An entry is created only on the first row with a given label, and later rows
                // with that label are skipped, so labels stay unique in order of first appearance;
                // for example, rows A, A, B give A=2 and B=1.
                if (preDataList.Where(r => r.name == $"{item.GOODS_STATUS}{item.GOODS_NAME}托盘数").Count() == 0)
                {
                    var preData = new PreData();
                    preData.name = $"{item.GOODS_STATUS}{item.GOODS_NAME}托盘数";
                    // Each count rescans the whole result for the same status and name pair.
                    preData.value = preStockData.Where(r => r.GOODS_NAME == item.GOODS_NAME && r.GOODS_STATUS == item.GOODS_STATUS).Count();
                    preDataList.Add(preData);
                }
            }

            stockData = preDataList.ToArray();
        }
        else
        {
            var preStockData = await stockSchema.Select(r => new { r.GOODS_NAME });
            List<PreData> preDataList = new();

            foreach (var item in preStockData)
            {
                if (preDataList.Where(r => r.name == $"{item.GOODS_NAME}托盘数").Count() == 0)
                {
                    var preData = new PreData();
                    preData.name = $"{item.GOODS_NAME}托盘数";
                    preData.value = preStockData.Where(r => r.GOODS_NAME == item.GOODS_NAME).Count();
                    preDataList.Add(preData);
                }
            }

            stockData = preDataList.ToArray();
        }

        List<StockStatisticsData> dataList = new();
        // Both branches store a PreData array, so this loop reads name and value from PreData
        // entries; value becomes a one-element string array to match the single X label.
        foreach (dynamic r in (IEnumerable<dynamic>)stockData)
        {
            var data = new StockStatisticsData();
            data.Name = r.name;
            data.Data = new string[] { Convert.ToString(r.value) };
            dataList.Add(data);
        }
        return new
        {
            XDatas = xDates.ToArray(),
            YDatas = dataList
        };
    }

    private class StockStatisticsData
    {
        public string Name { get; set; }

        public string[] Data { get; set; }
    }

    private class PreData
    {
        public string name { get; set; }

        public int value { get; set; }
    }
}
