/*
 * Counts records per label over a set of period labels and returns one RecordStatisticsData per
 * label with TotalCount filled in. Both public methods load rows through ReloadRecordList. Then,
 * for each distinct type, they add up how many rows have that type and a name matching an entry of
 * xDates. NormalCount and ErrorCount are set to 0 and left there.
 */
using Mirodor.Application.Query.Interfaces;
using Mirodor.Infrastructure.Configuration;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Compatible;
using Mirodor.Infrastructure.Database.Compatible.Extension;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Mirodor.Infrastructure.NoSql;
using Mirodor.Infrastructure.Soap;
using Mirodor.Infrastructure.Utilities;

namespace Mirodor.Application.Query.Implements;

public sealed partial class RecordService : IRecordService
{
    /// <summary>
    /// Returns a List&lt;RecordStatisticsData&gt; typed as object.
    /// </summary>
    public async Task<object> GetAllRecords(
        DateTime requestTimeFrom,
        DateTime requestTimeTo,
        List<string> xDates
    )
    {
        var records = await ReloadRecordList(
            requestTimeFrom: requestTimeFrom,
            requestTimeTo: requestTimeTo,
            xDates: xDates
        );

        var newRecords = new List<RecordStatisticsData>();

        foreach (var n in records)
        {
            // The first row of each type creates its entry; rows with a type already seen are
            // skipped.
            if (newRecords.Find(r => r.Name == n.type) != null) continue;

            var temp = new RecordStatisticsData
            {
                Name = n.type,
                TotalCount = 0,
                NormalCount = 0,
                ErrorCount = 0,
            };

            // Rows are counted once per xDates entry they match. For xDates [a, b] and rows of
            // type T named a, a, b and c, TotalCount is 3 and the c row is ignored; a duplicated
            // xDates entry would count its rows twice.
            for (var i = 0; i < xDates.Count; i++)
            {
                temp.TotalCount += records.Count(m => m.name == xDates[i] && m.type == n.type);
            }

            newRecords.Add(temp);
        }

        return newRecords;
    }

    /// <summary>
    /// Gives the same result as GetAllRecords for the same time range and xDates.
    /// </summary>
    public async Task<object> GetRecordStatistics(
        DateTime requestTimeFrom,
        DateTime requestTimeTo,
        List<string> xDates,
        bool bAC,
        string statisticsType,
        TimeSpan pickTimeFrom,
        TimeSpan pickTimeTo
    )
    {
        var records = await ReloadRecordList(
            requestTimeFrom: requestTimeFrom,
            requestTimeTo: requestTimeTo,
            xDates: xDates
        );

        var newRecords = new List<RecordStatisticsData>();

        foreach (var n in records)
        {
            if (newRecords.Find(r => r.Name == n.type) != null) continue;

            var temp = new RecordStatisticsData
            {
                Name = n.type,
                TotalCount = 0,
                NormalCount = 0,
                ErrorCount = 0,
            };

            for (var i = 0; i < xDates.Count; i++)
            {
                temp.TotalCount += records.Count(m => m.name == xDates[i] && m.type == n.type);
            }

            newRecords.Add(temp);
        }

        return newRecords;
    }

    /// <summary>
    /// Reads V_RECORD_LIST rows whose requestTime lies between the two bounds. The callers read the
    /// returned rows dynamically through their name and type members.
    /// </summary>
    private async Task<IEnumerable<dynamic>> ReloadRecordList(
        DateTime requestTimeFrom,
        DateTime requestTimeTo,
        List<string> xDates
    )
    {
        var databaseRecords = await Database.SelectAsync<V_RECORD_LIST>(
            selector: s =>
                s.Where(r => r.requestTime.Between(requestTimeFrom, requestTimeTo))
                    .Multi(
                        m => m.Count().Select(r => r.id).OddsEvens(x => Convert.ToInt32(x.type))
                    )
        );

        return databaseRecords;
    }

    public partial class RecordStatisticsData
    {
        /// <summary>
        /// Summed per label by GetAllRecords and GetRecordStatistics.
        /// </summary>
        public int TotalCount { get; set; }
        public int NormalCount { get; set; }
    }
}
