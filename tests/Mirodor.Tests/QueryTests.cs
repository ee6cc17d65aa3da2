/*
 * Tests the query services against a live database: each test inserts rows tagged with a fresh
 * random mark, asserts on counts, sums, lists and chart series that only those rows can produce,
 * and deletes them in a finally block. Services come from a small container built once for the
 * class. Each one is resolved from a new scope, so every call gets its own DefaultDb. Statistics
 * results are anonymous objects, so they are serialised to JSON and read back by property name,
 * the way a route would send them. The last test reads rows it does not insert and expects fixed
 * counts from the database as it stands.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using System.Text.Json;
using MySqlConnector;

namespace Mirodor.Tests;

/// <summary>
/// The query side (003) built from its own DependencyInjection over a DefaultDb: the filter, sort
/// and paging rules its lists rest on, and the statistics pieces. Each test inserts its own rows,
/// marked so that they cannot meet other rows, and deletes them again.
/// </summary>
public class QueryTests
{
    /// <summary>
    /// Built once when the class is first used and shared by every test, because the container
    /// holds no state of its own between calls.
    /// </summary>
    private static readonly IServiceProvider Services = Build();

    private static IServiceProvider Build()
    {
        // Only the registrations the query side needs are made: an empty configuration, the HTTP
        // client factory, a scoped DefaultDb on the test connection string and the SOAP client.
        // Constructing the query DependencyInjection adds the services themselves to the same
        // collection.
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        services.AddHttpClient();
        services.AddScoped<IDefaultDb>(_ => new DefaultDb(TestDatabase.ConnectionString));
        services.AddScoped<Mirodor.Infrastructure.Soap.Drameza.WmsAPIService>();
        new Mirodor.Application.Query.DependencyInjection(services);
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// A new scope per call means two services fetched in one test share no scoped DefaultDb.
    /// </summary>
    private static T Get<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Used by the tests to insert and delete their own rows directly, apart from the services
    /// under test.
    /// </summary>
    private static readonly IDefaultDb Db = new DefaultDb(TestDatabase.ConnectionString);

    /// <summary>The statistics return anonymous objects; read them as the route's JSON.</summary>
    private static JsonElement Json(object value) => JsonSerializer.SerializeToElement(value);

    /// <summary>
    /// Turns each series element into its Name and its Data as strings. Numbers and strings can
    /// then be compared alike: a Data value of 22 reads as "22".
    /// </summary>
    private static IEnumerable<(string Name, string[] Data)> Series(JsonElement list) =>
        list.EnumerateArray().Select(s => (s.GetProperty("Name").GetString(), s.GetProperty("Data").EnumerateArray().Select(d => d.ToString()).ToArray()));

    /// <summary>
    /// "Q" plus eight upper-case hex digits, such as "Q1A2B3C4D". Codes, names and barcodes built
    /// from it match no other test's rows in substring or prefix filters.
    /// </summary>
    private static string Mark() => "Q" + Guid.NewGuid().ToString("N")[..8].ToUpper();

    /// <summary>
    /// Inserts an enabled "RAW" material in class 2 unless told otherwise and returns its new
    /// GOODS_ID.
    /// </summary>
    private static async Task<int> Goods(string code, string name, int cls = 2, bool flag = true) =>
        (int)await Db.Insert(new T_GOODS_MAIN { CLASS_ID = cls, TYPE_ID = "RAW", GOODS_CODE = code, GOODS_NAME = name, GOODS_FLAG = flag });

    [Fact]
    public async Task MaterialList_FiltersSortsByViewModelNameAndPages()
    {
        // Four materials: A named "b…", B named "a…", C in class 5 named "c…", and D disabled.
        // Name order is therefore B, A, C, while code order is A, B, C.
        var mark = Mark();
        var ids = new List<int>
        {
            await Goods(mark + "A", "b" + mark),
            await Goods(mark + "B", "a" + mark),
            await Goods(mark + "C", "c" + mark, cls: 5),
            await Goods(mark + "D", "d" + mark, flag: false),
        };
        // The finally block deletes the four rows even when an assertion fails, so a failed run
        // leaves no materials behind.
        try
        {
            var material = Get<IMaterialService>();
            // Reduces a list to the last letter of each code, so "ABC" means A, B, C in that
            // order.
            string Codes(IEnumerable<Application.Query.ViewModels.Material> list) => string.Concat(list.Select(m => m.Code[^1..]));

            // code is a substring match, disabled materials are left out, category is an IN list
            Assert.Equal(3, await material.GetMaterialCount(mark, null, null, null));
            // With type "RAW" and category [2], C (class 5) drops out, leaving A and B.
            Assert.Equal(2, await material.GetMaterialCount(mark, null, "RAW", new[] { 2 }));
            // An empty category array matches nothing (0). A null category applies no filter.
            Assert.Equal(0, await material.GetMaterialCount(mark, null, null, Array.Empty<int>()));
            // no sort, or an unknown name: the id tie-breaker
            Assert.Equal("ABC", Codes(await material.GetMaterialList(mark, null, null, null, null, null, null)));
            // The unknown sort name is ignored rather than refused, so the order falls back to id:
            // A, B, C.
            Assert.Equal("ABC", Codes(await material.GetMaterialList(mark, null, null, null, "nothing desc", null, null)));
            // the sort names view-model members (any case, "desc" or "-"), mapped back to columns
            Assert.Equal("BAC", Codes(await material.GetMaterialList(mark, null, null, null, "Name", null, null)));
            // Descending by code gives C, B, A.
            Assert.Equal("CBA", Codes(await material.GetMaterialList(mark, null, null, null, "code desc", null, null)));
            // Category descending puts C (class 5) before the class-2 rows. Name descending then
            // orders A ("b…") before B ("a…"), giving "CAB".
            Assert.Equal("CAB", Codes(await material.GetMaterialList(mark, null, null, null, "category desc, name desc", null, null)));
            // offset rows skipped, then limit rows
            Assert.Equal("BA", Codes(await material.GetMaterialList(mark, null, null, null, "-code", 1, 2)));
            // exact code or prefix
            Assert.Equal(mark + "B", (await material.GetMaterial(mark + "B", false)).Code);
            // With prefix matching, the bare mark matches any of the materials. Only the start of
            // the code is checked.
            Assert.StartsWith(mark, (await material.GetMaterial(mark, true)).Code);
            // With exact matching, the bare mark equals no code, so the result is null.
            Assert.Null(await material.GetMaterial(mark, false));
        }
        finally
        {
            // ids holds every inserted GOODS_ID, including the disabled D that the lists never
            // return.
            await Db.From<T_GOODS_MAIN>().Where(g => ids.Contains(g.GOODS_ID)).Delete();
        }
    }

    [Fact]
    public async Task StockList_FiltersAndStockStatistics()
    {
        // Three pallets of one material: 10 "ok" with no flag at cell 1111, 5 "ng" with no flag at
        // 2111, and 7 "ok" flagged false at 3111. Pallet 1 also has an Outfeed task. The total is
        // 10 + 5 + 7 = 22.
        var mark = Mark();
        var goods = await Goods(mark, "G" + mark);
        var storages = new List<int>();
        async Task Pallet(string barcode, int cell, decimal qty, string qc, bool? flag)
        {
            // Each storage id is recorded before its line is inserted, so the cleanup also reaches
            // a pallet whose line insert fails.
            var storage = (int)await Db.Insert(new T_STORAGE_MAIN { STOCK_BARCODE = barcode, CELL_ID = cell, CREATE_TIME = DateTime.Now });
            storages.Add(storage);
            var line = (int)await Db.Insert(new T_STORAGE_LIST { STORAGE_ID = storage, GOODS_ID = goods, QTY = qty, GOODS_QC_STATE = qc, STORAGE_LIST_FLAG = flag });
            // the column defaults to 1, a line without a flag is left to its QC state
            if (flag is null) await Db.From<T_STORAGE_LIST>().Where(l => l.STORAGE_LIST_ID == line).Update(l => new T_STORAGE_LIST { STORAGE_LIST_FLAG = null });
        }
        await Pallet(mark + "1", 1111, 10, "ok", null);
        await Pallet(mark + "2", 2111, 5, "ng", null);
        await Pallet(mark + "3", 3111, 7, "ok", false);
        // Only the task's barcode ties it to pallet 1, so excludeTask drops that pallet's 10.
        var task = (int)await Db.Insert(new T_MANAGE_MAIN { MANAGE_TYPE = "Outfeed", STOCK_BARCODE = mark + "1", BEGIN_TIME = DateTime.Now });
        try
        {
            var stock = Get<IStockService>();
            Assert.Equal(22, await stock.GetStockQtySum(barcode: mark));
            // The long positional call only sets the barcode filter. All three pallets share the
            // mark as a prefix.
            Assert.Equal(3, await stock.GetStockCount(null, null, null, null, null, null, null, mark, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null));
            // enabled: flag set, or no flag with a good QC state; the pallet with a task is left out on request
            Assert.Equal(10, await stock.GetStockQtySum(barcode: mark, enabled: true));
            // Enabled false takes the other two: 5 (ng, no flag) + 7 (flag false) = 12.
            Assert.Equal(12, await stock.GetStockQtySum(barcode: mark, enabled: false));
            // Dropping pallet 1 for its task leaves 5 + 7 = 12.
            Assert.Equal(12, await stock.GetStockQtySum(barcode: mark, excludeTask: true));
            // Laneway "2" and area 200001 each select one pallet in this data: 5 (cell 2111) and 7
            // (cell 3111).
            Assert.Equal(5, await stock.GetStockQtySum(barcode: mark, laneway: "2"));
            Assert.Equal(7, await stock.GetStockQtySum(barcode: mark, area: new[] { 200001 }));
            // QC "ng" in category 2 gives 5, and the cell code filter gives 10, so the two sums
            // add up to 15.
            Assert.Equal(15, await stock.GetStockQtySum(barcode: mark, qc: "ng", category: new[] { 2 }) + await stock.GetStockQtySum(barcode: mark, cell: "01-01-01-01-1"));
            // the sum follows the page it is given
            Assert.Equal(7, await stock.GetStockQtySum(barcode: mark, sort: "quantity desc", offset: 1, limit: 1));
            // Sorted by barcode descending, the first page of two holds pallets 3 and 2.
            var list = await stock.GetStockList(null, null, null, null, null, null, null, mark, null, null, null, null, null, null, null, null, null, "barcode desc", 0, 2, null, null, null, null, null, null, null, null, null);
            Assert.Equal(new[] { mark + "3", mark + "2" }, list.Select(s => s.Barcode));

            // stock statistics: quantity and pallets per material, split by QC state on request
            var statistics = Get<IStatisticsService>();
            // The series name is the material name followed by "EA". Its single value is the 22 of
            // all three pallets.
            var quantity = Series(Json(await statistics.StockStatistics(false)).GetProperty("StockData"));
            Assert.Equal(22, decimal.Parse(quantity.Single(d => d.Name == $"G{mark}EA").Data.Single()));
            // When split by QC state, the name is prefixed with the state. "ok" holds 10 + 7 = 17.
            var byQc = Series(Json(await statistics.StockStatistics(true)).GetProperty("StockData"));
            Assert.Equal(17, decimal.Parse(byQc.Single(d => d.Name == $"okG{mark}EA").Data.Single()));
            // Two "ok" pallets carry the material, so the pallet count is "2".
            var pallets = Series(Json(await statistics.StockPalletStatistics(true)).GetProperty("YDatas"));
            Assert.Equal("2", pallets.Single(d => d.Name == $"okG{mark}托盘数").Data.Single());
        }
        finally
        {
            // The task and the list rows are deleted before the rows they point at: task, then
            // lines, then pallets, then the material.
            await Db.From<T_MANAGE_MAIN>().Where(m => m.MANAGE_ID == task).Delete();
            await Db.From<T_STORAGE_LIST>().Where(l => storages.Contains(l.STORAGE_ID.Value)).Delete();
            await Db.From<T_STORAGE_MAIN>().Where(s => storages.Contains(s.STORAGE_ID)).Delete();
            await Db.From<T_GOODS_MAIN>().Where(g => g.GOODS_ID == goods).Delete();
        }
    }

    [Fact]
    public async Task RecordStatistics_ReturnsInAndOutSeries()
    {
        // Five records follow. Infeed: A 4 on Mon 5 Feb, B 6 on 5 Feb, and A 1 on 7 Feb. ApplyOut:
        // A 3 on 6 Feb. PalletOut: B 2 on Mon 12 Feb, which falls outside the day range but inside
        // the week and month ranges below.
        var mark = Mark();
        var a = await Goods(mark + "A", "A" + mark);
        var b = await Goods(mark + "B", "B" + mark);
        var records = new List<int>();
        async Task Record(string type, string time, int goods, decimal qty)
        {
            var id = (int)await Db.Insert(new T_RECORD_MAIN { RECORD_TYPE = type, STOCK_BARCODE = mark, START_CELL_ID = 1111, END_CELL_ID = 12123, BEGIN_TIME = DateTime.Parse(time), END_TIME = DateTime.Parse(time) });
            records.Add(id);
            await Db.Insert(new T_RECORD_LIST { RECORD_ID = id, GOODS_ID = goods, QTY = qty });
        }
        // 2001-02-05 is a Monday, 2001-02-11 a Sunday
        await Record("Infeed", "2001-02-05 10:00", a, 4);
        await Record("Infeed", "2001-02-05 11:00", b, 6);
        await Record("ApplyOut", "2001-02-06 09:00", a, 3);
        await Record("Infeed", "2001-02-07 08:00", a, 1);
        await Record("PalletOut", "2001-02-12 08:00", b, 2);
        // interface calls received (in) and sent (out), a failed one among them; 2001-04-02 is a Monday
        var calls = new List<int>();
        // Direction "0" rows: three on 2 April (one failed) and one on 3 April. Direction "1"
        // rows: two on 2 April (one failed) and one on 3 April. All are stamped at 10:00.
        foreach (var (direction, no, day, success) in new[] { ("0", "Received", 2, 1), ("0", "Received", 2, 1), ("0", "Received", 2, 0), ("0", "Received", 3, 1), ("1", mark + "1", 2, 1), ("1", mark + "2", 2, 0), ("1", mark + "3", 3, 1) })
            calls.Add((int)await Db.Insert(new T_INTERFACE_RECORD { DIRECTION = direction, REQUEST_NO = no, RESULT = success == 1 ? "Success" : "Fail", SUCCESS = success, CHECK_SINGLE = "0", REQUEST_TIME = new DateTime(2001, 4, day, 10, 0, 0) }));
        try
        {
            var service = Get<IRecordService>();
            // Returns the x axis labels and the in and out series keyed by series name, each value
            // parsed to int.
            async Task<(string[] x, Dictionary<string, int[]> inData, Dictionary<string, int[]> outData)> Run(string from, string to, string type, bool bAC, string type2)
            {
                var result = Json(await service.RecordStatistics(DateTime.Parse(from), DateTime.Parse(to), type, bAC, type2));
                Dictionary<string, int[]> Of(string name) => Series(result.GetProperty(name)).ToDictionary(s => s.Name, s => s.Data.Select(int.Parse).ToArray());
                return (result.GetProperty("xDate").EnumerateArray().Select(x => x.GetString()).ToArray(), Of("inData"), Of("outData"));
            }

            // One bucket per day. In sums 4 + 6 = 10 on the 5th, 0, then 1. Out holds only the 3
            // on the 6th.
            var day = await Run("2001-02-05 00:00", "2001-02-07 23:59:59", "day", false, "EA");
            Assert.Equal(new[] { "2001-02-05", "2001-02-06", "2001-02-07" }, day.x);
            Assert.Equal(new[] { 10, 0, 1 }, day.inData["入库EA"]);
            Assert.Equal(new[] { 0, 3, 0 }, day.outData["出库EA"]);

            // one series per material, each with its own values
            var perGoods = await Run("2001-02-05 00:00", "2001-02-07 23:59:59", "day", true, "EA");
            Assert.Equal(new[] { 4, 0, 1 }, perGoods.inData[$"A{mark}入库EA"]);
            Assert.Equal(new[] { 6, 0, 0 }, perGoods.inData[$"B{mark}入库EA"]);
            Assert.Equal(new[] { 0, 3, 0 }, perGoods.outData[$"A{mark}出库EA"]);

            // pallets instead of quantities
            var pallets = await Run("2001-02-05 00:00", "2001-02-07 23:59:59", "day", false, "pallet");
            Assert.Equal(new[] { 2, 0, 1 }, pallets.inData["入库托盘数"]);
            Assert.Equal(new[] { 0, 1, 0 }, pallets.outData["出库托盘数"]);
            var palletsPerGoods = await Run("2001-02-05 00:00", "2001-02-07 23:59:59", "day", true, "pallet");
            // B has one Infeed record, on the 5th.
            Assert.Equal(new[] { 1, 0, 0 }, palletsPerGoods.inData[$"B{mark}入库托盘数"]);

            // weeks start on Monday, also when the range starts on a Sunday
            var week = await Run("2001-02-11 00:00", "2001-02-12 23:59:59", "week", false, "EA");
            // The range starts on Sunday 11 Feb, yet the first bucket is labelled Monday 5 Feb and
            // counts the whole week: in 4 + 6 + 1 = 11, out 3. The second week holds the PalletOut
            // 2, so PalletOut counts as out.
            Assert.Equal(new[] { "2001-02-05", "2001-02-12" }, week.x);
            Assert.Equal(new[] { 11, 0 }, week.inData["入库EA"]);
            Assert.Equal(new[] { 3, 2 }, week.outData["出库EA"]);

            // One February bucket counts three Infeed records and two out records (ApplyOut and
            // PalletOut).
            var month = await Run("2001-02-01 00:00", "2001-02-28 23:59:59", "month", false, "pallet");
            Assert.Equal(new[] { "2001-02" }, month.x);
            Assert.Equal(new[] { 3 }, month.inData["入库托盘数"]);
            Assert.Equal(new[] { 2 }, month.outData["出库托盘数"]);

            // the interface call statistics: per day, in and out apart, the whole week and month, failed requests per day
            var log = (Application.Query.Implements.RecordService)service;
            DateTime Apr(int day) => new(2001, 4, day);
            List<string> days = new() { "2001-04-02", "2001-04-03" };
            TimeSpan first = TimeSpan.Zero, last = new(23, 59, 59);
            async Task<string> Of(Task<object> statistics, string name) => string.Join(",", Json(await statistics).GetProperty("statisticsData").GetProperty(name).EnumerateArray());
            // The in count includes the failed call: three on the 2nd, one on the 3rd.
            Assert.Equal("3,1", await Of(log.GetInRecordStatistics(Apr(2), Apr(4), days, false, "day", first, last), "count"));
            Assert.Equal("2,1", await Of(log.GetOutRecordStatistics(Apr(2), Apr(4), days, false, "day", first, last), "count"));
            // A week bucket starting 2 April sums all four direction "0" calls. So does the April
            // month bucket.
            Assert.Equal("4", await Of(log.GetInRecordStatistics(Apr(2), Apr(9).AddSeconds(-1), new() { "2001-04-02" }, false, "week", first, last), "count"));
            Assert.Equal("4", await Of(log.GetInRecordStatistics(Apr(1), Apr(30).Add(last), new() { "2001-04" }, false, "month", first, last), "count"));
            // errorCount counts only failed calls: one each way on the 2nd, none on the 3rd.
            Assert.Equal("1,0", await Of(log.GetInRecordStatisticsByStock(Apr(2), Apr(4), days, false, "day", first, last), "errorCount"));
            Assert.Equal("1,0", await Of(log.GetOutRecordStatisticsByStock(Apr(2), Apr(4), days, false, "day", first, last), "errorCount"));

            // the record list over the same rows: transaction IN list, start or end area
            var stock = Get<IStockService>();
            // The three Infeed records carry the mark as barcode. Their quantities in area 110000
            // sum to 4 + 6 + 1 = 11.
            Assert.Equal(3, await stock.GetRecordCount(barcode: mark, transaction: new[] { "Infeed" }));
            Assert.Equal(11, await stock.GetRecordListQtySum(barcode: mark, transaction: new[] { "Infeed" }, area: new[] { 110000 }));
            // Quantity descending, limited to two, gives 6 then 4.
            Assert.Equal(new[] { 6m, 4m }, (await stock.GetRecordList(barcode: mark, sort: "quantity desc", limit: 2)).Select(r => r.Quantity));
        }
        finally
        {
            // Interface rows are deleted by their own ids. Record lines go before their records,
            // and the materials go last.
            await Db.From<T_INTERFACE_RECORD>().Where(r => calls.Contains(r.ID)).Delete();
            await Db.From<T_RECORD_LIST>().Where(l => records.Contains(l.RECORD_ID.Value)).Delete();
            await Db.From<T_RECORD_MAIN>().Where(r => records.Contains(r.RECORD_ID)).Delete();
            await Db.From<T_GOODS_MAIN>().Where(g => g.GOODS_ID == a || g.GOODS_ID == b).Delete();
        }
    }

    [Fact]
    public async Task TvStatistics_ReachesTheGivenSqlServerSql()
    {
        // The board's own SQL is written for SQL Server and stays so: MariaDB refuses it as a
        // syntax error once the rest of the method (a PCBA on line 1 with its last station) has run.
        var tv = (int)await Db.Insert(new T_TV_BASE { PROD_LINE = 1, MIN_NO = 2, PCBA_RFID = Mark(), TV_STATUS = 1 });
        // A path status row ties the TV row to an operate code, so the method reaches its final
        // query.
        var path = (int)await Db.Insert(new T_PATH_STATUS { TV_ID = tv, OPERATE_CODE = "1650021", OPERATE_TIME = DateTime.Now });
        try
        {
            // The failure surfaces as the driver's exception, with the parse error code, instead
            // of being caught by the service.
            var error = await Assert.ThrowsAsync<MySqlException>(() => Get<IStatisticsService>().GetTvStatistics(1));
            Assert.Equal(MySqlErrorCode.ParseError, error.ErrorCode);
        }
        finally
        {
            // The child path row is deleted before the TV row it references.
            await Db.From<T_PATH_STATUS>().Where(p => p.PATH_STATUS_ID == path).Delete();
            await Db.From<T_TV_BASE>().Where(t => t.TV_ID == tv).Delete();
        }
    }

    [Fact]
    public async Task WarehouseIdentityAndMessage_ReadWhatTheTablesHold()
    {
        // These assertions read the seeded tables and insert nothing, so they depend on the seed
        // as it stands.
        var warehouse = Get<IWarehouseService>();
        // Without paging, the list length equals the count.
        Assert.Equal(await warehouse.GetWarehouseCount(), (await warehouse.GetWarehouseList(null, null, null)).Count());
        Assert.Equal(4, await warehouse.GetAreaCount(null, 2));
        // "id desc" orders the two requested areas as 200001 then 100001.
        Assert.Equal(new[] { 200001, 100001 }, (await warehouse.GetAreaList(new[] { 100001, 200001 }, null, "id desc", null, null)).Select(a => a.Id));
        Assert.Equal(6, await warehouse.GetCellCount(new[] { 100001 }, "Cell", null, null, null, null, "2", null));
        Assert.Equal(1, await warehouse.GetCellCount(new[] { 100001 }, "Station", true, false, null, null, null, null));
        // Cells whose code starts with "03-01-", ordered by column descending then deep ascending,
        // first two rows.
        Assert.Equal(new[] { 3121, 3122 }, (await warehouse.GetCellList(null, "Cell", null, null, "03-01-", null, "column desc,deep", 0, 2, null, null)).Select(c => c.Id));
        Assert.Equal(2, await warehouse.GetEmergencyCount(null, null, "out"));
        Assert.Equal(new[] { "12201" }, (await warehouse.GetEmergencyList("122", "1", null)).Select(e => e.StationCode));

        var identity = Get<IIdentityService>();
        var user = await identity.GetUser(1);
        Assert.Equal("admin", user.Account);
        Assert.Equal(new[] { 1 }, user.Role);
        Assert.Equal(new[] { 1, 2, 3 }, (await identity.GetMenu(1)).Select(m => m.Id));
        // An unknown user id gives an empty menu, not null.
        Assert.Empty(await identity.GetMenu(-1));

        var mark = Mark();
        var messages = new List<int>();
        try
        {
            // A random user id from 900000 to 999998 keeps the two message links apart from users
            // other tests read.
            var userId = 900000 + Random.Shared.Next(99999);
            // "one" on 1 March is read, and "two" on 2 March is unread.
            foreach (var (subject, time, read) in new[] { ("one", "2001-03-01", true), ("two", "2001-03-02", false) })
            {
                var id = (int)await Db.Insert(new T_SYS_MESSAGE { MESSAGE_SUBJECT = $"{mark} {subject}", MESSAGE_SOURCE = 1, MESSAGE_TIME = DateTime.Parse(time) });
                messages.Add(id);
                await Db.Insert(new T_SYS_MESSAGE_LIST { MESSAGE_ID = id, USER_ID = userId, READ_FLAG = read });
            }
            var message = Get<IMessageService>();
            // Both messages match the mark for this user with source "1". Only "two" is unread.
            Assert.Equal(2, await message.GetCount(userId, mark, "1", null, null, null));
            Assert.Equal(1, await message.GetCount(userId, mark, null, null, null, false));
            // Another user id sees neither message, because the list rows tie each message to one
            // user.
            Assert.Equal(0, await message.GetCount(userId + 1, mark, null, null, null, null));
            // "two" is stamped exactly 2 March 00:00, equal to both bounds, and it is counted.
            Assert.Equal(1, await message.GetCount(userId, null, null, DateTime.Parse("2001-03-02"), DateTime.Parse("2001-03-02"), null));
            // The first row of a one-row page is the later message, "two".
            Assert.Equal($"{mark} two", (await message.GetList(userId, mark, null, null, null, null, 0, 1)).Single().Subject);
            Assert.Equal(true, (await message.GetItem(userId, messages[0])).Flag);
            // A message that belongs to another user gives null, not an error.
            Assert.Null(await message.GetItem(userId + 1, messages[0]));
        }
        finally
        {
            // The user links are removed before the messages they point at.
            await Db.From<T_SYS_MESSAGE_LIST>().Where(l => messages.Contains(l.MESSAGE_ID)).Delete();
            await Db.From<T_SYS_MESSAGE>().Where(m => messages.Contains(m.MESSAGE_ID)).Delete();
        }
    }
}
