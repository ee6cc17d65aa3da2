/*
 * Writes rows through command-side services, or straight into the database where the test needs
 * them, then reads them back through query-side services resolved from the running app's container
 * and checks that each query finds what was stored. InitializeAsync awaits _program.Reset, so
 * every test starts from the seed. Inbound, Store and Infeed put pallets and tasks in place with
 * fixed stations and cells. Statistics methods answer anonymous objects, so Json serializes them
 * and Series picks one named series out of a list and joins its values. One test also goes through
 * HTTP, because only calls served by the route are logged as API records.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using C = Mirodor.Application.Command.ViewModels;
using Cmd = Mirodor.Application.Command.Interfaces;
using Q = Mirodor.Application.Query.Interfaces;
using Task = System.Threading.Tasks.Task;

namespace Mirodor.Tests.Jobs;

/// <summary>
/// One test a query job (shared/JOBS.md 35-43), through the query side in the program's own
/// composition, on rows the command side's jobs wrote (the seed, or the test, where nothing in the
/// program writes them). The filter, sort, paging and series rules are QueryTests'. The blacklist
/// of 43 is read in MasterDataJobsTests (33). GetTvStatistics is left out: its SQL is written for
/// SQL Server and stays so (QueryTests shows that it gets there).
/// </summary>
[Collection("Program")]
public sealed class QueryJobsTests : IAsyncLifetime
{
    /// <summary>
    /// Shared by every class in the "Program" collection, which xUnit runs one after another
    /// against one program and database.
    /// </summary>
    private readonly ProgramFixture _program;

    public QueryJobsTests(ProgramFixture program) => _program = program;

    public Task InitializeAsync() => _program.Reset();

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task Materials_query_answers_the_categories_materials_and_safety_limits_created()
    {
        // Parent 2 puts the new category under the seeded category 2, which the tree query then
        // shows as that category's only child.
        var (category, _) = await _program.Call((Cmd.IMaterialService s) => s.CreateCategory(new C.Category { Parent = 2, Code = "AUX", Name = "辅料" }));
        var (id, _) = await _program.Call((Cmd.IMaterialService s) => s.CreateMaterial(new C.Material { Category = category, Group = "AUX", Code = "AX35", Name = "辅料一" }));
        await _program.Call((Cmd.IMaterialService s) => s.CreateSafety(new C.Safety { Material = id, Warehouse = new[] { 2 }, LowerLimit = 1 }));

        var material = Get<Q.IMaterialService>();
        // GetCategoryTree answers Tree nodes, so the new category is found through the Children of
        // seeded category 2.
        Assert.Equal("AUX", (await material.GetCategoryTree()).Single(n => n.Value.Id == 2).Children.Single().Value.Code);
        Assert.Equal("辅料一", (await material.GetMaterialItem(id)).Name);
        // The group "AUX" and the category id together narrow the count to the one material
        // created.
        Assert.Equal(1, await material.GetMaterialCount(null, null, "AUX", new[] { category }));
        Assert.Equal(new[] { id }, (await material.GetMaterialList(null, null, "AUX", null, null, null, null)).Select(m => m.Id));
        // The limit was set for warehouse 2 only, so counting by warehouse 2 finds it and by
        // warehouse 1 finds none.
        Assert.Equal((1, 0), (await material.GetSafetyCount("AX35", null, 2), await material.GetSafetyCount("AX35", null, 1)));
        Assert.Equal(1m, (await material.GetSafetyList("AX35", null, 2, null, null, null)).Single().LowerLimit);
        Assert.Equal(id, (await material.GetMaterial("AX35", false)).Id);
    }

    [Fact]
    public async Task Orders_query_answers_the_types_flows_orders_and_lines_created()
    {
        var (type, _) = await _program.Call((Cmd.IOrderService s) => s.CreateType(new C.Ordtyp { Code = "IN", Name = "入库单" }));
        var (flow, _) = await _program.Call((Cmd.IOrderService s) => s.CreateFlow(MasterDataJobsTests.Flow(type)));
        // The batch is set so the line query can show it is carried from the order line.
        var line = new C.Order.Line { Material = 1, Quantity = 5, Batch = "B36" };
        var (id, _) = await _program.Call((Cmd.IOrderService s) => s.CreateOrder(new C.Order { Type = type, Flow = flow, No = "RK36", Lines = new[] { line } }));

        var order = Get<Q.IOrderService>();
        Assert.Contains(await order.GetTypeList(), t => t.Id == type && t.Code == "IN");
        // The action list comes from the program rather than from this test and includes
        // "inbound".
        Assert.Contains("inbound", await order.GetActionList());
        var listed = (await order.GetFlowList()).Single(f => f.Id == flow);
        Assert.Equal(new[] { "新建", "入库" }, listed.Nodes.Select(n => n.Name));
        // The listed path refers to node ids as the flow list gives them, with the first node as
        // its source.
        Assert.Equal(listed.Nodes.First().Id, listed.Paths.Single().Source);
        Assert.Equal(1, await order.GetOrderCount(type, null, null, null, null, null, null));
        var found = (await order.GetOrderList(type, flow, null, null, null, null, null, null, null, null)).Single();
        // The order's actions come from the first node's Detail for the order's type, which Flow
        // sets to one group holding "edit".
        Assert.Equal(("RK36", "edit"), (found.No, found.Action.Single().Single()));
        Assert.Equal(1, await order.GetLineCount(id));
        var lines = (await order.GetLineList(id, null, null, null)).Single();
        Assert.Equal((1, 5m, "B36"), (lines.Material.Value, lines.Quantity.Value, lines.Batch));
    }

    [Fact]
    public async Task Stock_query_answers_the_pallet_its_record_batch_and_shortage()
    {
        // Puts 10 pieces of material 1, batch B37, into cell 1111.
        await Inbound("M2C00037", "B37");
        // A lower limit of 20 for warehouse 1 sits above the 10 pieces stored, which is what the
        // shortage queries below find.
        await _program.Call((Cmd.IMaterialService s) => s.CreateSafety(new C.Safety { Material = 1, Warehouse = new[] { 1 }, LowerLimit = 20 }));

        var stock = Get<Q.IStockService>();
        // Every other filter is null; only the barcode narrows the count and list to the pallet
        // just stored.
        Assert.Equal(1, await stock.GetStockCount(null, null, null, null, null, null, null, "M2C00037", null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null));
        var pallet = (await stock.GetStockList(null, null, null, null, null, null, null, "M2C00037", null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)).Single();
        // RM0001 is the code of material 1 in the seed, and the pallet holds the stored batch and
        // quantity.
        Assert.Equal(("RM0001", "B37", 10m), (pallet.Code, pallet.Batch, pallet.Quantity));
        Assert.Equal(10m, await stock.GetStockQtySum(barcode: "M2C00037"));
        Assert.Equal(1, await stock.GetSafetyCount("shortage", new[] { 1 }, null, "RM0001", null));
        Assert.Equal(10m, (await stock.GetSafetyList("shortage", null, null, "RM0001", null, null, null, null)).Single().Quantity);
        // The inbound wrote one stock record, with transaction "Inbound" and the 10 pieces.
        Assert.Equal(1, await stock.GetRecordCount(barcode: "M2C00037"));
        Assert.Equal("Inbound", (await stock.GetRecordList(barcode: "M2C00037")).Single().Transaction);
        Assert.Equal(10m, await stock.GetRecordListQtySum(barcode: "M2C00037"));
        Assert.Contains(await stock.GetBatchList(1), b => b.Code == "B37");
    }

    [Fact]
    public async Task Task_query_answers_the_infeed_task()
    {
        // An infeed at station 12201 in warehouse 1 with no destination given.
        var id = await Infeed("M2C00038");

        Assert.Equal(1, await Get<Q.ITaskService>().GetTaskCount(null, "Infeed", null, "M2C00038", null, null, null, null));
        var task = (await Get<Q.ITaskService>().GetTaskList(null, null, null, "M2C00038", null, null, null, null, null, null, null)).Single();
        // Original is answered as the station's name, not its id.
        Assert.Equal((id, "Infeed", "一号库入库口"), (task.Id, task.Type, task.Original));
    }

    [Fact]
    public async Task Wcs_query_answers_the_control_order_of_the_infeed()
    {
        await Infeed("M2C00039");

        // The third argument, 1, matches the Function the infeed's control order carries.
        Assert.Equal(1, await Get<Q.IWcsService>().GetInstructionCount(null, null, 1, null, "M2C00039", null, null, null, null, null));
        var instruction = (await Get<Q.IWcsService>().GetInstructionList(null, null, null, null, "M2C00039", null, null, null, null, null, null, null, null)).Single();
        Assert.Equal((1, "M2C00039"), (instruction.Function, instruction.Barcode));
    }

    [Fact]
    public async Task Record_query_answers_interface_api_and_failed_feedback_records_and_in_out_statistics()
    {
        // One time is used for start and end, so the record falls inside the day ranges queried
        // below.
        var now = DateTime.Now;
        var record = new C.InterfaceRecord { DIRECTION = "1", METHOD = "feedback", BARCODE = "M2C00040", REQUEST_NO = "REQ40", RESULT = "Success", START_TIME = now, END_TIME = now };
        // Append answers null when the record is stored.
        Assert.Null(await _program.Call((Cmd.IInterfaceService s) => s.Append(record)));
        // two calls through the route, which logs each call it serves
        var api = _program.App.Urls.First();
        // The answer of this Infeed is not checked; the call only has to be logged by the route.
        await _program.Http.PostAsync($"{api}/api/command/Task/Infeed", new StringContent("{\"task\":{\"Barcode\":\"M2C00040\",\"Original\":12201,\"Warehouse\":1}}"));
        // The count answers 1 because the Infeed is logged and the count request itself is not yet
        // counted while it is being answered.
        Assert.Equal("1", await (await _program.Http.PostAsync($"{api}/api/query/Record/GetApiRecordCount", new StringContent("{}"))).Content.ReadAsStringAsync());
        // the row stands for a refused report
        await _program.Database.Insert(new T_ERROR_FEEDBACK { REQUEST_NO = "REQ40", BARCODE = "M2C00040", RESULT = "Fail", START_TIME = now });

        var records = Get<Q.IRecordService>();
        Assert.Equal(1, await records.GetInterfaceRecordCount(null, null, "REQ40", null, null, null, null, null, null));
        Assert.Equal("M2C00040", (await records.GetInterfaceRecordList(null, "feedback", "REQ40", null, "Success", null, null, null, null, null, null, null)).Single().BARCODE);
        // Two: the Infeed and the count request above, both served by the route; the service calls
        // this test makes directly are not counted.
        Assert.Equal(2, await records.GetApiRecordCount(null, null, null, null, null));
        Assert.Equal(("Task", "Infeed"), (await records.GetApiRecordList(null, "Infeed", null, null, null, null, null, null)).Select(r => (r.CONTROLLER_NAME, r.METHOD)).Single());
        Assert.Equal(1, await records.GetErrfeedbackCount(null, "REQ40", null, null, null, null, null, null));
        Assert.Equal("M2C00040", (await records.GetErrfeedbackList(null, null, null, new[] { "Fail" }, null, null, null, null, null, null, null)).Single().BARCODE);

        // one pallet put away and one applied out today
        await Store("M2C00140", 1211);
        // ApplyOut asks warehouse 1 for material 1; Complete finishing the outfeed task with a
        // null failure is what makes the day's out side count.
        var (outfeed, _) = await _program.Call((Cmd.ITaskService s) => s.ApplyOut(new C.Task { Warehouse = 1, Materials = new[] { 1 }, Destination = 110000, Transaction = "ApplyOut" }));
        Assert.Null(await _program.Call((Cmd.ITaskService s) => s.Complete(outfeed)));
        // The day range runs from midnight to one second before the next midnight; in pieces, the
        // in and out series each hold a single value, 1.
        var day = Json(await records.RecordStatistics(now.Date, now.Date.AddDays(1).AddSeconds(-1), "day", false, "EA"));
        Assert.Equal(("1", "1"), (Series(day, "inData", "入库EA"), Series(day, "outData", "出库EA")));
        // With unit "pallet" and the month grouping, the same day is counted as one pallet in and
        // one pallet out.
        var month = Json(await records.RecordStatistics(now.Date, now.Date, "month", false, "pallet"));
        Assert.Equal(("1", "1"), (Series(month, "inData", "入库托盘数"), Series(month, "outData", "出库托盘数")));
        // the dashboard's seven-day trend ends with today
        var board = Json(await ((Mirodor.Application.Query.Implements.StatisticsService)Get<Q.IStatisticsService>()).Statistics(null));
        Assert.True(board.GetProperty("manage_his_receipts_data")[6].GetDecimal() > 0 && board.GetProperty("manage_his_consignment_data")[6].GetDecimal() > 0);
    }

    [Fact]
    public async Task Statistics_query_answers_the_stock_and_the_led_lines()
    {
        await Inbound("M2C00041", "B41");
        // LED rows are written straight to the database; GetTVLedInfo is then asked for this
        // address.
        var led = (int)await _program.Database.Insert(new T_LED_MAIN { LED_IP = "127.0.0.41", LED_STATUS = "1", IS_SEND = "0" });
        await _program.Database.Insert(new T_LED_LIST { LED_ID = led, LINE_NO = "1", LINE_TEXT = "M2C00041入库" });

        var statistics = Get<Q.IStatisticsService>();
        // The series is named from material 1's seed name and the unit, and its one value is the
        // 10 pieces stored.
        Assert.Equal(10m, decimal.Parse(Series(Json(await statistics.StockStatistics(false)), "StockData", "原材料一EA")));
        Assert.Equal("1", Series(Json(await statistics.StockPalletStatistics(false)), "YDatas", "原材料一托盘数"));
        // GetTVLedInfo answers the lines of the LED with that address under Data.
        var lines = Json(await statistics.GetTVLedInfo("127.0.0.41")).GetProperty("Data");
        Assert.Equal("M2C00041入库", lines.EnumerateArray().Single().GetProperty("LINE_TEXT").GetString());
    }

    [Fact]
    public async Task Warehouse_query_answers_the_layout_a_disabled_cell_and_an_emergency_station()
    {
        // Disables one cell by name with a tag as its reason, then marks station 12123 for
        // emergency, whose answer is a null failure.
        await _program.Call((Cmd.ITaskService s) => s.Disable(1, new[] { "01-02-01-01-1" }, "检修"));
        Assert.Null(await _program.Call((Cmd.ITaskService s) => s.Emergency("12123", "2", 1)));

        var warehouse = Get<Q.IWarehouseService>();
        Assert.Equal(2, await warehouse.GetWarehouseCount());
        // The seed has two warehouses, listed with codes M2C then M2A, and two areas in warehouse
        // 1.
        Assert.Equal(new[] { "M2C", "M2A" }, (await warehouse.GetWarehouseList(null, null, null)).Select(w => w.Code));
        Assert.Equal(2, await warehouse.GetAreaCount(null, 1));
        Assert.Equal("ASRS1", (await warehouse.GetAreaList(new[] { 100001 }, null, null, null, null)).Single().Code);
        Assert.Equal(1, await warehouse.GetCellCount(null, "Cell", null, null, null, "Disabled", null, null));
        // A filter value that is not a number matches no cell instead of failing.
        Assert.Equal(0, await warehouse.GetCellCount(null, null, null, null, null, null, "abc", null));
        Assert.Equal(("01-02-01-01-1", "检修"), (await warehouse.GetCellList(null, null, null, null, null, "Disabled", null, null, null, null, null)).Select(c => (c.Name, c.Tag)).Single());
        Assert.Equal(1, await warehouse.GetEmergencyCount(null, "2", null));
        // The emergency list answers the station by its code, "12123".
        Assert.Equal("12123", (await warehouse.GetEmergencyList(null, "2", "out")).Single().StationCode);
    }

    [Fact]
    public async Task Identity_and_message_queries_answer_the_user_created_its_menu_and_messages()
    {
        // The user gets role 1, whose menu the GetMenu check reads.
        var (user, _) = await _program.Call((Cmd.IBasicService s) => s.CreateUser(new C.User { Name = "张三", Account = "zhang", Password = "pw", Role = new[] { 1 } }));
        await _program.Call((Cmd.IMessageService s) => s.SendMessage(new C.Message { Subject = "盘点" }, user));

        var found = await Get<Q.IIdentityService>().GetUser(user);
        Assert.Equal(("zhang", 1), (found.Account, found.Role.Single()));
        // Role 1 grants the menus with ids 1, 2 and 3.
        Assert.Equal(new[] { 1, 2, 3 }, (await Get<Q.IIdentityService>().GetMenu(user)).Select(m => m.Id));

        var messages = Get<Q.IMessageService>();
        // With the flag filter false, the message just sent, still unread, is counted.
        Assert.Equal(1, await messages.GetCount(user, null, null, null, null, false));
        // a source that is not a number reads as 0, the source of a message sent without one
        Assert.Equal(1, await messages.GetCount(user, null, "abc", null, null, null));
        // The message is found by subject, giving the id MarkMessage needs.
        var message = (await messages.GetList(user, "盘点", null, null, null, null, null, null)).Single();
        await _program.Call((Cmd.IMessageService s) => s.MarkMessage(user, new[] { message.Id }, true));
        // After marking, the item's Flag is true for this user.
        Assert.Equal(true, (await messages.GetItem(user, message.Id)).Flag);
    }

    /// <summary>A query service in a scope of its own, as the route resolves it.</summary>
    private T Get<T>() => _program.App.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>A pallet of 10 pieces of material 1 in the batch, placed in cell 1111.</summary>
    private async Task Inbound(string barcode, string batch) =>
        Assert.Null(await _program.Call((Cmd.IStockService s) => s.Inbound(new C.Stock { Barcode = barcode, Lines = new[] { new C.Stock.Line { Material = 1, Quantity = 10, Batch = batch } } }, null, 1111)));

    /// <summary>A pallet of one piece put away as the program does it: inbound at the station, then a manual infeed.</summary>
    private async Task Store(string barcode, int cell)
    {
        // The line carries quality state and times as well as material and quantity.
        var line = new C.Stock.Line { Material = 1, Quantity = 1, QualityState = "ok", InboundTime = DateTime.Now, InventoryTime = DateTime.Now };
        // Inbound books the pallet at station 12201; the Infeed then moves it from that station to
        // the given cell as a manual task, whose failure must be null.
        Assert.Null(await _program.Call((Cmd.IStockService s) => s.Inbound(new C.Stock { Barcode = barcode, Lines = new[] { line } }, true, 12201)));
        Assert.Null((await _program.Call((Cmd.ITaskService s) => s.Infeed(new C.Task { Warehouse = 1, Barcode = barcode, Original = 12201, Destination = cell, Manual = true }))).Item2);
    }

    private async Task<int> Infeed(string barcode)
    {
        // Infeed answers the task id and a failure; a non-null failure fails the calling test
        // here.
        var (id, failure) = await _program.Call((Cmd.ITaskService s) => s.Infeed(new C.Task { Barcode = barcode, Original = 12201, Warehouse = 1 }));
        Assert.Null(failure);
        return id;
    }

    /// <summary>The statistics answer anonymous objects; read them as the route's JSON.</summary>
    private static JsonElement Json(object value) => JsonSerializer.SerializeToElement(value);

    /// <summary>The values of the named series of a list of { Name, Data }, joined by commas.</summary>
    private static string Series(JsonElement result, string list, string name) =>
        string.Join(",", result.GetProperty(list).EnumerateArray().Single(s => s.GetProperty("Name").GetString() == name).GetProperty("Data").EnumerateArray().Select(d => d.ToString()));
}
