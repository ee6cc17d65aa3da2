using Mirodor.Application.Command.Interfaces;
using Failure = Mirodor.Application.Command.ViewModels.Failure;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using ViewModels = Mirodor.Application.Command.ViewModels;

namespace Mirodor.Tests.Jobs;

/// <summary>
/// One test a path of the WCS jobs (shared/JOBS.md 20-23), through IWcsService in the program's own
/// composition, from the seed. The WCS is played by rows: it writes requests into T_IO_REQUEST,
/// states into T_IO_CONTROL and T_IO_STATION; the tests then poll as the program does.
/// </summary>
[Collection("Program")]
public sealed class WcsJobsTests : IAsyncLifetime
{
    private readonly ProgramFixture _program;

    public WcsJobsTests(ProgramFixture program) => _program = program;

    public Task InitializeAsync() => _program.Reset();

    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>The WCS writes a request; the program polls once.</summary>
    private async Task<T_IO_REQUEST> Request(int function, string device, string barcode, int task = 0, string remark = null, string parameters = null)
    {
        var id = (int)await _program.Database.Insert(new T_IO_REQUEST
        {
            REQUEST_FUNCTION = function, REQUEST_WAREHOUSE = device[..1], DEVICE_CODE = device, STOCK_BARCODE = barcode,
            MANAGE_ID = task, REQUEST_PARAMETERS = parameters, REQUEST_REMARK = remark,
        });
        await _program.Call<IWcsService>(s => s.AccessInputs());
        return await _program.Database.From<T_IO_REQUEST>().Where(r => r.REQUEST_ID == id).Single();
    }

    /// <summary>The WCS moves a task's control order to a state; the program polls once.</summary>
    private async Task Output(int task, int state, string remark = null)
    {
        await _program.Database.From<T_IO_CONTROL>().Where(c => c.MANAGE_ID == task).Update(c => new T_IO_CONTROL { CONTROL_STATUS = state, CONTROL_REMARK = remark });
        await _program.Call<IWcsService>(s => s.AccessOutputs());
    }

    private async Task<int> Infeed(string barcode)
    {
        var (id, failure) = await _program.Call<ITaskService, (int, Failure)>(s => s.Infeed(new ViewModels.Task { Barcode = barcode, Original = 12201, Warehouse = 1 }));
        Assert.Null(failure);
        return id;
    }

    private Task<T_MANAGE_MAIN> StoredTask(string barcode) => _program.Database.From<T_MANAGE_MAIN>().Where(t => t.STOCK_BARCODE == barcode).Single();

    private Task<T_IO_CONTROL> Order(string barcode) => _program.Database.From<T_IO_CONTROL>().Where(c => c.STOCK_BARCODE == barcode).Single();

    /// <summary>A pallet registered in stock with one line of the goods, at the cell (null: not placed).</summary>
    private async Task Stock(string barcode, int goods, int? cell) =>
        Assert.Null(await _program.Call<IStockService, Failure>(s => s.Inbound(
            new ViewModels.Stock { Barcode = barcode, Lines = new[] { new ViewModels.Stock.Line { Material = goods, Quantity = 1 } } }, null, cell)));

    [Fact]
    public async Task AccessInputs_infeed_request_creates_the_task_and_its_infeed_order()
    {
        var request = await Request(1, "12201", "M2C00001");

        Assert.Equal((1, null), (request.REQUEST_STATUS, request.ERROR_TEXT));
        var task = await StoredTask("M2C00001");
        Assert.Equal(("Infeed", 12201), (task.MANAGE_TYPE, task.START_CELL_ID));
        var order = await Order("M2C00001");
        Assert.Equal((task.MANAGE_ID, 1, "In", "12201"), (order.MANAGE_ID.Value, order.CONTROL_FUNCTION.Value, order.CONTROL_DIRECTION, order.START_DEVICE_CODE));
    }

    [Fact]
    public async Task AccessInputs_empty_pallet_request_registers_the_pallet_and_conveys_it_to_the_supply_station()
    {
        var request = await Request(13, "12226", "M2C00002");

        Assert.Equal((1, null), (request.REQUEST_STATUS, request.ERROR_TEXT));
        // The Stock domain's PalletIn (JOBS.md 28), reached only from here.
        var stock = await _program.Database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == "M2C00002").Single();
        Assert.Equal(12226, stock.CELL_ID);
        Assert.Equal(5, (await _program.Database.From<T_STORAGE_LIST>().Where(l => l.STORAGE_ID == stock.STORAGE_ID).Single()).GOODS_ID);
        Assert.NotNull(await _program.Database.From<T_RECORD_MAIN>().Where(r => r.STOCK_BARCODE == "M2C00002" && r.RECORD_TYPE == "PalletIn").Single());
        var task = await StoredTask("M2C00002");
        Assert.Equal(("Bypass", 12226, 12123), (task.MANAGE_TYPE, task.START_CELL_ID.Value, task.END_CELL_ID.Value));
    }

    [Fact]
    public async Task AccessInputs_query_request_is_answered_through_Para02()
    {
        await Infeed("M2C00003");

        var busy = await Request(17, "12201", "M2C00003");
        var idle = await Request(17, "12201", "M2C00004");

        Assert.Equal((1, "1"), (busy.REQUEST_STATUS, busy.REQUEST_PARA02));
        Assert.Equal((1, "0"), (idle.REQUEST_STATUS, idle.REQUEST_PARA02));
    }

    [Fact]
    public async Task AccessInputs_refused_request_is_logged_with_its_error()
    {
        // An empty pallet asked for at the supply station, with none in stock.
        var request = await Request(2, "12123", null);

        Assert.Equal((2, "可用极片数量(0),不满足需求数量(1)"), (request.REQUEST_STATUS, request.ERROR_TEXT));
        Assert.Empty(await _program.Database.From<T_MANAGE_MAIN>().Select());

        // A non-pallet reported at a station the warehouse lacks; a state reported for a task that is gone changes nothing.
        var unknown = await Request(14, "22999", "M2A00004");
        Assert.Equal((2, "操作位置不正确"), (unknown.REQUEST_STATUS, unknown.ERROR_TEXT));
        Assert.Equal(1, (await Request(11, "12201", null, 999, parameters: "Wcsgot")).REQUEST_STATUS);
    }

    [Fact]
    public async Task AccessInputs_refused_infeed_is_retried_as_a_scan_error_of_the_expected_pallet()
    {
        // The WCS could not read the pallet it expected (the remark names it): the infeed of what it
        // read is refused, then retried as a scan error, which fails the expected pallet's task.
        var id = await Infeed("M2C00005");

        var request = await Request(1, "12201", "NoRead", remark: "M2C00005");

        Assert.Equal((2, "操作位置不正确"), (request.REQUEST_STATUS, request.ERROR_TEXT));
        Assert.Null(await StoredTask("NoRead"));
        var task = await StoredTask("M2C00005");
        Assert.Equal(("ScanError", "扫描条码NoRead与任务条码M2C00005不一致"), (task.MANAGE_STATUS, task.MANAGE_REMARK));
        // SetOutputStatus told the WCS, so the order is not synced back again.
        var order = await Order("M2C00005");
        Assert.Equal((1004, 1004), (order.CONTROL_STATUS.Value, order.PRE_STATUS.Value));
    }

    [Fact]
    public async Task AccessInputs_move_report_holds_the_outbound_pallet_at_its_transit_place_until_it_completes()
    {
        // An empty pallet put away by the WCS, then sent out; the WCS reports it off its cell (function 3).
        await Stock("M2C00009", 5, null);
        var infeed = await Infeed("M2C00009");
        var cell = (await StoredTask("M2C00009")).END_CELL_ID;
        await Output(infeed, 999);
        var (id, failure) = await _program.Call<ITaskService, (int, Failure)>(s => s.PalletOut(new ViewModels.Task { Barcode = "M2C00009", Destination = 12123, Warehouse = 1 }));
        Assert.Null(failure);

        Assert.Equal(1, (await Request(3, "12123", "M2C00009", id)).REQUEST_STATUS);
        Assert.Equal(912123, (await StoredTask("M2C00009")).TRANSIT_PLACE);
        Assert.Equal(912123, (await _program.Database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == "M2C00009").Single()).CELL_ID);
        var source = await _program.Database.From<T_WH_CELL>().Where(c => c.CELL_ID == cell).Single();
        Assert.Equal(("0", "Empty"), (source.LOCK_STATUS, source.CELL_STATUS));

        await Output(id, 999);
        Assert.Equal(12123, (await _program.Database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == "M2C00009").Single()).CELL_ID);
        Assert.Empty(await _program.Database.From<T_WH_CELL>().Where(c => c.CELL_STATUS == "Full" || c.LOCK_STATUS == "1").Select());
    }

    [Fact]
    public async Task AccessInputs_non_pallet_request_conveys_the_pallet_to_the_agv_station_with_the_tag_it_registered()
    {
        // Registered with its AGV leg; the WCS reports it at the inbound station (function 14), then done (function 6).
        const string tag = "{\"isAgv\":\"1\",\"slTarget\":\"L6-2\",\"requestNo\":\"RQ-B1\"}";
        Assert.Null(await _program.Call<IStockService, Failure>(s => s.Inbound(
            new ViewModels.Stock { Barcode = "M2A00003", Tag = tag, Lines = new[] { new ViewModels.Stock.Line { Material = 1, Quantity = 1 } } }, null, null)));

        Assert.Equal(1, (await Request(14, "22201", "M2A00003")).REQUEST_STATUS);
        var task = await StoredTask("M2A00003");
        Assert.Equal(("Bypass", 29101, "RQ-B1", tag), (task.MANAGE_TYPE, task.END_CELL_ID.Value, task.REQUEST_NO, task.MANAGE_TAG));

        await _program.Http.DeleteAsync($"{_program.Stub}/received");
        Assert.Equal(1, (await Request(6, "29101", "M2A00003", task.MANAGE_ID)).REQUEST_STATUS);
        Assert.Null(await StoredTask("M2A00003"));
        Assert.Contains("L6-2", await _program.Http.GetStringAsync($"{_program.Stub}/received?system=agv"));
    }

    [Fact]
    public async Task AccessOutputs_running_executes_the_task_and_completed_completes_it()
    {
        await Stock("M2C00006", 1, null);
        var id = await Infeed("M2C00006");
        var cell = (await StoredTask("M2C00006")).END_CELL_ID;

        await Output(id, 10);
        Assert.Equal("Running", (await StoredTask("M2C00006")).MANAGE_STATUS);
        Assert.Equal(10, (await Order("M2C00006")).PRE_STATUS);

        await Output(id, 999);
        Assert.Null(await StoredTask("M2C00006"));
        var order = await Order("M2C00006");
        Assert.Equal((999, true), (order.PRE_STATUS.Value, order.END_TIME.HasValue));
        Assert.Equal(cell, (await _program.Database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == "M2C00006").Single()).CELL_ID);
        Assert.Equal("Full", (await _program.Database.From<T_WH_CELL>().Where(c => c.CELL_ID == cell).Single()).CELL_STATUS);

        // An outbound task whose tag is plain text: completed, the station's LED shows it.
        await Stock("M2C00016", 5, 1211);
        var (outbound, failure) = await _program.Call<ITaskService, (int, Failure)>(s => s.PalletOut(new ViewModels.Task { Barcode = "M2C00016", Destination = 12123, Warehouse = 1, Tag = "plain" }));
        Assert.Null(failure);
        await Output(outbound, 999);
        Assert.Contains("M2C00016出库", await _program.Http.GetStringAsync($"{_program.Stub}/received?system=led"));
    }

    [Fact]
    public async Task AccessOutputs_failed_order_fails_its_task_with_the_wcs_message()
    {
        var id = await Infeed("M2C00007");

        await Output(id, 1009, "货叉故障");

        var task = await StoredTask("M2C00007");
        Assert.Equal(("Fail", "货叉故障"), (task.MANAGE_STATUS, task.MANAGE_REMARK));
        var order = await Order("M2C00007");
        Assert.Equal((1009, 1009), (order.CONTROL_STATUS.Value, order.PRE_STATUS.Value));
    }

    [Fact]
    public async Task AccessOutputs_completion_refused_by_the_agv_dispatcher_leaves_the_task_AgvFail()
    {
        // An empty pallet out to the AGV station: on completion the AGV is sent to the tag's
        // target, and this task names none.
        await Stock("M2A00001", 9, 3111);
        var (id, failure) = await _program.Call<ITaskService, (int, Failure)>(s => s.PalletOut(new ViewModels.Task { Barcode = "M2A00001", Destination = 22017, Warehouse = 2 }));
        Assert.Null(failure);
        await _program.Http.DeleteAsync($"{_program.Stub}/received");

        await Output(id, 999);

        Assert.Equal("AgvFail", (await StoredTask("M2A00001")).MANAGE_STATUS);
        Assert.Contains("M2A00001", await _program.Http.GetStringAsync($"{_program.Stub}/received?system=agv"));
        Assert.Equal(1005, (await Order("M2A00001")).PRE_STATUS);
    }

    [Fact]
    public async Task AccessStation_emptied_station_gets_an_empty_pallet_sent_out()
    {
        await Stock("M2C00008", 5, 1111);
        await _program.Database.From<T_IO_STATION>().Where(s => s.DEVICE_CODE == "12123").Update(s => new T_IO_STATION { STATION_ISFULL = false });

        await _program.Call<IWcsService>(s => s.AccessStation());

        Assert.False((await _program.Database.From<T_IO_STATION>().Where(s => s.DEVICE_CODE == "12123").Single()).SYNC_ISFULL);
        var task = await StoredTask("M2C00008");
        Assert.Equal(("PalletOut", 1111, 12123), (task.MANAGE_TYPE, task.START_CELL_ID.Value, task.END_CELL_ID.Value));
        var order = await Order("M2C00008");
        Assert.Equal((2, "Out", "12123"), (order.CONTROL_FUNCTION.Value, order.CONTROL_DIRECTION, order.END_DEVICE_CODE));
    }

    [Fact]
    public async Task AccessInputs_pass_request_at_a_pass_move_station_sends_a_pass_move_order_without_a_task()
    {
        await _program.Database.Insert(new T_WH_PATH { WAREHOUSE_ID = 2, PATH_TYPE = "PassMove", START_ID = 29101, END_ID = 22201, PATH_ORDER = 1 });

        var request = await Request(4, "29101", "M2A00002");

        Assert.Equal(1, request.REQUEST_STATUS);
        Assert.Null(await StoredTask("M2A00002"));
        var order = await Order("M2A00002");
        Assert.Equal((0, 4, "Pass", "22201", "2"), (order.MANAGE_ID.Value, order.CONTROL_FUNCTION.Value, order.CONTROL_DIRECTION, order.END_DEVICE_CODE, order.END_WAREHOUSE_CODE));

        // Its completion has no task to reach: it is only marked synced.
        await Output(0, 999);
        Assert.Equal((999, true), ((await Order("M2A00002")).PRE_STATUS.Value, (await Order("M2A00002")).END_TIME.HasValue));
    }
}
