/*
 * Tests each ITaskService command against the running program. Each checks the rows the command
 * leaves in the task, control-order, cell, storage and record tables, and the requests the program
 * sent out over HTTP. Those requests are read back from the received log under _program.Stub. Most
 * tests first place a pallet with Store, which inbounds it at its warehouse's infeed station and
 * runs a manual infeed into the cell, so the pallet sits in a known cell with no task left over.
 * The database is reset and the received log cleared before each test, and the database reset
 * again after, so counts of sent requests only see that test's work. The Manage, Order, Cell and
 * StockCell lookups return null when no row matches, which tests use to prove that a task or order
 * was removed.
 */
using System.Text.Json.Nodes;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain.Task.Enums;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Task = System.Threading.Tasks.Task;
using ViewModels = Mirodor.Application.Command.ViewModels;

namespace Mirodor.Tests.Jobs;

/// <summary>
/// One test a Task job (shared/JOBS.md 1-19), each through ITaskService in the program's own
/// composition, from the seed.
/// </summary>
[Collection("Program")]
public sealed class TaskJobsTests : IAsyncLifetime
{
    /// <summary>
    /// Shared fixture of the "Program" collection, handed to each test class in it by xUnit.
    /// </summary>
    private readonly ProgramFixture _program;

    public TaskJobsTests(ProgramFixture program) => _program = program;

    public async Task InitializeAsync()
    {
        await _program.Reset();
        // An empty received log lets tests assert an exact count, such as Single, of the requests
        // sent to a system.
        await _program.Http.DeleteAsync($"{_program.Stub}/received");
    }

    /// <summary>
    /// Resetting after the test as well leaves no tasks or locks behind for the next class in the
    /// collection.
    /// </summary>
    public Task DisposeAsync() => _program.Reset();

    [Fact]
    public async Task Infeed_puts_the_pallet_away_to_a_free_cell()
    {
        // No destination is given, so the service picks the cell itself.
        var (id, failure) = await _program.Call<ITaskService, (int, Failure)>(s =>
            s.Infeed(new ViewModels.Task { Barcode = "M2C00001", Original = 12201, Warehouse = 1 }));

        Assert.Null(failure);
        var task = await _program.Database.From<T_MANAGE_MAIN>().Where(t => t.MANAGE_ID == id).Single();
        Assert.Equal("Infeed", task.MANAGE_TYPE);
        var order = await _program.Database.From<T_IO_CONTROL>().Where(c => c.MANAGE_ID == id).Single();
        // An infeed's control order has function 1; the outfeed and transfer tests below expect 2
        // and 3.
        Assert.Equal(1, order.CONTROL_FUNCTION);
    }

    [Fact]
    public async Task Infeed_by_hand_stores_the_pallet_at_once_and_sends_the_WCS_nothing()
    {
        // Store: inbound at 12201, then a manual infeed to the cell.
        await Store("M2C00020", 1211);

        // A manual infeed leaves neither a task nor a control order behind, only a cell that is
        // unlocked and "Full".
        Assert.Empty(await _program.Database.From<T_MANAGE_MAIN>().Where(t => t.STOCK_BARCODE == "M2C00020").Select());
        Assert.Empty(await _program.Database.From<T_IO_CONTROL>().Where(c => c.STOCK_BARCODE == "M2C00020").Select());
        var cell = await Cell(1211);
        Assert.Equal(("0", "Full"), (cell.LOCK_STATUS, cell.CELL_STATUS));
    }

    [Fact]
    public async Task Outfeed_sends_the_stored_pallet_to_the_station()
    {
        await Store("M1G00002", 1211);
        // The destination is given as a "device:" string rather than a number.
        var (id, failure) = await Run(s => s.Outfeed(new ViewModels.Task { Warehouse = 1, Barcode = "M1G00002", Destination = "device:12123" }));

        Assert.Null(failure);
        var task = await Manage(id);
        // The task runs from the stored cell to the station, the cell is locked with "1", and the
        // order has function 2.
        Assert.Equal(("Outfeed", 1211, 12123), (task.MANAGE_TYPE, task.START_CELL_ID, task.END_CELL_ID));
        Assert.Equal("1", (await Cell(1211)).LOCK_STATUS);
        Assert.Equal(2, (await Order(id)).CONTROL_FUNCTION);

        await Store("M1G00012", 1221);
        (_, failure) = await Run(s => s.Outfeed(new ViewModels.Task { Warehouse = 1, Barcode = "M1G00012", Destination = "device:99999" }));
        // A device that is not a known station is refused before any task is made.
        Assert.Equal("目标位置不正确", failure.ErrorMessage);
    }

    [Fact]
    public async Task Transfer_moves_the_pallet_to_the_named_cell()
    {
        await Store("M1G00003", 1211);
        // A "name:" destination resolves to cell 2211, and both start and end cells are locked.
        var (id, failure) = await Run(s => s.Transfer(new ViewModels.Task { Warehouse = 1, Barcode = "M1G00003", Destination = "name:02-02-01-01-1" }));

        Assert.Null(failure);
        var task = await Manage(id);
        Assert.Equal(("Transfer", 1211, 2211), (task.MANAGE_TYPE, task.START_CELL_ID, task.END_CELL_ID));
        Assert.Equal(new[] { "1", "1" }, new[] { (await Cell(1211)).LOCK_STATUS, (await Cell(2211)).LOCK_STATUS });
        Assert.Equal(3, (await Order(id)).CONTROL_FUNCTION);
    }

    [Fact]
    public async Task Bypass_conveys_from_station_to_station_but_not_a_stored_pallet()
    {
        // A bypass goes between two stations given as numbers, for a pallet that holds no stock.
        var (id, failure) = await Run(s => s.Bypass(new ViewModels.Task { Warehouse = 1, Barcode = "M2C00004", Original = 12226, Destination = 12123 }));

        Assert.Null(failure);
        var task = await Manage(id);
        Assert.Equal(("Bypass", 12226, 12123), (task.MANAGE_TYPE, task.START_CELL_ID, task.END_CELL_ID));

        await Store("M2C00014", 1211);
        (_, failure) = await Run(s => s.Bypass(new ViewModels.Task { Warehouse = 1, Barcode = "M2C00014", Original = 12226, Destination = 12123 }));
        // Once the pallet is stored in a cell, a bypass of it is refused.
        Assert.Equal("不允许操作立库中的库存", failure.ErrorMessage);
    }

    [Fact]
    public async Task Execute_marks_the_task_running()
    {
        var id = await NewInfeed("M2C00005");

        // Execute returns only a Failure, null on success.
        Assert.Null(await Run(s => s.Execute(id)));
        Assert.Equal("Running", (await Manage(id)).MANAGE_STATUS);
        // Id 0 matches no task, and the failure names the Id property.
        Assert.Equal("Id", (await Run(s => s.Execute(0))).PropertyName);
    }

    [Fact]
    public async Task Cancel_removes_the_task_its_order_and_lock_and_records_it()
    {
        var id = await NewInfeed("M2C00006");
        // The end cell the infeed chose, read before the cancel deletes the task.
        var cell = (int)(await Manage(id)).END_CELL_ID;

        Assert.Null(await Run(s => s.Cancel(id)));
        Assert.Null(await Manage(id));
        Assert.Null(await Order(id));
        // Cancelling unlocks the chosen cell, writes a "Cancel" record, and sends one led message
        // whose line1 names the barcode.
        Assert.Equal("0", (await Cell(cell)).LOCK_STATUS);
        Assert.Equal("Cancel", (await Record("M2C00006")).RECORD_TYPE);
        Assert.Equal("M2C00006出库取消", (string)(await Received("led")).Single()["line1"]);
    }

    [Fact]
    public async Task Complete_by_hand_stores_the_pallet_at_the_station_and_frees_the_cell()
    {
        // The tag of an outbound task is kept in its record, with the completion by hand added.
        var applied = await ApplyOut("M2A00007", 3211, "device:22123", null, "{\"orderInfo\":\"O7\"}");
        Assert.Null(await Run(s => s.Complete(applied)));
        // The completion record still contains the orderInfo field of the task's tag.
        Assert.Contains("\"orderInfo\":\"O7\"", (await Record("M2A00007")).RECORD_TAG);


        // A second pallet in warehouse 1 checks what a by-hand completion does to stock and cell.
        await Store("M1G00007", 1211);
        var (id, _) = await Run(s => s.Outfeed(new ViewModels.Task { Warehouse = 1, Barcode = "M1G00007", Destination = "device:12123" }));

        Assert.Null(await Run(s => s.Complete(id)));
        Assert.Null(await Manage(id));
        Assert.Null(await Order(id));
        // Completion moves the stock to station 12123 and deletes both the task and its order.
        Assert.Equal(12123, await StockCell("M1G00007"));
        var cell = await Cell(1211);
        // The cell it left is unlocked and "Empty".
        Assert.Equal(("0", "Empty"), (cell.LOCK_STATUS, cell.CELL_STATUS));
    }

    [Fact]
    public async Task Complete_refused_by_the_AGV_sets_AgvFail_and_RecompleteForNoAgv_finishes_without_it()
    {
        // The tag asks for an AGV with an unknown target; destination 270002 resolves to end cell
        // 22017.
        var id = await ApplyOut("M2A00017", 3211, 270002, null, "{\"isAgv\":\"1\",\"slTarget\":\"NOWHERE\"}");
        Assert.Equal(22017, (await Manage(id)).END_CELL_ID);

        // The refusal comes back as AttemptedValue "AgvFail", and both task and order keep that
        // state instead of being removed.
        Assert.Equal("AgvFail", (await Run(s => s.Complete(id))).AttemptedValue);
        Assert.Equal("AgvFail", (await Manage(id)).MANAGE_STATUS);
        Assert.Equal((int)TaskState.AgvFail, (await Order(id)).CONTROL_STATUS);

        // Tag "1" finishes the task without the AGV: task and order are deleted, the stock lands
        // in 22017, and exactly one agv request is in the log.
        var (_, failure) = await Run(s => s.RecompleteForNoAgv(new ViewModels.Task { Id = id, Tag = "1", Operator = 1 }));
        Assert.Null(failure);
        Assert.Null(await Manage(id));
        Assert.Null(await Order(id));
        Assert.Equal(22017, await StockCell("M2A00017"));
        Assert.Single(await Received("agv"));
    }

    [Fact]
    public async Task RecompleteForNoHiwms_finishes_a_task_HiWMS_refused()
    {
        var id = await ApplyOut("M2A00027", 3211, "device:22123", "REQ27", null);
        // HiWMS has closed this request already, so it refuses the outbound report.
        await _program.Http.PostAsync($"{_program.Stub}/hiwms/feedback", JsonContent("{\"requestNo\":\"REQ27\",\"barcode\":\"M2A00027\",\"transaction\":\"ApplyOut\",\"status\":\"3\"}"));

        // The refused report comes back as AttemptedValue "WmsResultFail"; the task stays, and an
        // error feedback row keeps the request number.
        Assert.Equal("WmsResultFail", (await Run(s => s.Complete(id))).AttemptedValue);
        Assert.NotNull(await Manage(id));
        Assert.Equal("REQ27", (await _program.Database.From<T_ERROR_FEEDBACK>().Where(f => f.BARCODE == "M2A00027").Single()).REQUEST_NO);

        // Recompleting finishes the task and places the stock at station 22123, and the hiwms log
        // then holds two requests.
        var (_, failure) = await Run(s => s.RecompleteForNoHiwms(new ViewModels.Task { Id = id, Tag = "1", Operator = 1 }));
        Assert.Null(failure);
        Assert.Null(await Manage(id));
        Assert.Equal(22123, await StockCell("M2A00027"));
        Assert.Equal(2, (await Received("hiwms")).Count);
    }

    [Fact]
    public async Task Block_sets_the_task_blocked_with_the_reason()
    {
        var id = await NewInfeed("M2C00008");

        // Block takes the reason as a separate argument, stored as the task's remark.
        Assert.Null(await Run(s => s.Block(id, "堵塞")));
        var task = await Manage(id);
        Assert.Equal(("Blocked", "堵塞"), (task.MANAGE_STATUS, task.MANAGE_REMARK));
    }

    [Fact]
    public async Task Disable_takes_a_cell_out_of_use_and_Enable_puts_it_back()
    {
        // Cells are named; the unknown "nope" gives a null state while the known one gives true,
        // and the call as a whole still succeeds.
        var (states, failure) = await Run(s => s.Disable(1, new[] { "01-02-01-01-1", "nope" }, "检修"));
        Assert.Null(failure);
        Assert.Equal(new bool?[] { true, null }, states);
        var cell = await Cell(1211);
        // The disable reason is kept in the cell tag.
        Assert.Equal(("Disabled", "检修"), (cell.RUN_STATUS, cell.CELL_TAG));
        (_, failure) = await Run(s => s.Infeed(new ViewModels.Task { Warehouse = 1, Barcode = "M2C00009", Original = 12201, Destination = 1211 }));
        // An infeed into the disabled cell is refused.
        Assert.Equal("目标位置不正确", failure.ErrorMessage);

        (states, failure) = await Run(s => s.Enable(1, new[] { "01-02-01-01-1" }));
        // Enable reports a state per name in the same way.
        Assert.Null(failure);
        Assert.Equal(new bool?[] { true }, states);
        Assert.Equal("Enabled", (await Cell(1211)).RUN_STATUS);
    }

    [Fact]
    public async Task ApplyOut_picks_the_cell_holding_the_material_for_the_area()
    {
        await Store("M2C00010", 1211);
        // Asks for material 1 for area 110000; the service finds the cell holding it and routes to
        // station 12123.
        var (id, failure) = await Run(s => s.ApplyOut(new ViewModels.Task { Warehouse = 1, Materials = new[] { 1 }, Destination = 110000, Transaction = "ApplyOut" }));

        Assert.Null(failure);
        var task = await Manage(id);
        // The task takes the stored pallet's barcode and runs from cell 1211 to 12123.
        Assert.Equal(("ApplyOut", "M2C00010", 1211, 12123), (task.MANAGE_TYPE, task.STOCK_BARCODE, task.START_CELL_ID, task.END_CELL_ID));
        Assert.Equal("1", (await Cell(1211)).LOCK_STATUS);
        Assert.Equal(2, (await Order(id)).CONTROL_FUNCTION);

        // A station's id is no area.
        (_, failure) = await Run(s => s.ApplyOut(new ViewModels.Task { Warehouse = 1, Materials = new[] { 1 }, Destination = 12123, Transaction = "ApplyOut" }));
        // A station id given where an area is expected is refused.
        Assert.Equal("目标位置不正确", failure.ErrorMessage);
    }

    [Fact]
    public async Task PalletOut_sends_the_empty_pallet_to_the_station()
    {
        // Material 5 is used for the empty-pallet tests.
        await Store("M2C00011", 1211, 5);
        var (id, failure) = await Run(s => s.PalletOut(new ViewModels.Task { Warehouse = 1, Barcode = "M2C00011", Destination = 12123 }));

        Assert.Null(failure);
        var task = await Manage(id);
        Assert.Equal(("PalletOut", 1211, 12123), (task.MANAGE_TYPE, task.START_CELL_ID, task.END_CELL_ID));
        Assert.Equal(2, (await Order(id)).CONTROL_FUNCTION);

        await Store("M2C00021", 1221, 5);
        // The destinations are objects because Destination takes both strings and numbers; a
        // non-station device and "L1" are both refused.
        foreach (var destination in new object[] { "device:99999", "L1" })
            Assert.Equal("目标位置不正确", (await Run(s => s.PalletOut(new ViewModels.Task { Warehouse = 1, Barcode = "M2C00021", Destination = destination }))).Item2.ErrorMessage);
    }

    [Fact]
    public async Task AgvApplyOut_sends_a_pallet_of_the_material_to_the_target_and_CancelAgvApplyOut_calls_it_back()
    {
        await Store("M2A00012", 3211);
        // AgvApplyOut returns the barcode of the pallet it chose, with material RM0001 and target
        // L6-2.
        var (barcode, failure) = await Run(s => s.AgvApplyOut("REQ12", "RM0001", null, "1", "L6-2", "u1"));

        Assert.Null(failure);
        Assert.Equal("M2A00012", barcode);
        var task = await _program.Database.From<T_MANAGE_MAIN>().Where(t => t.REQUEST_NO == "REQ12").Single();
        // The task keeps the type "ApplyOut" and runs from 3211 to 22017.
        Assert.Equal(("ApplyOut", 3211, 22017), (task.MANAGE_TYPE, task.START_CELL_ID, task.END_CELL_ID));
        Assert.Equal(2, (await Order(task.MANAGE_ID)).CONTROL_FUNCTION);

        // Cancelling by request number doesn't delete the task: it is marked "CallDelete" and its
        // order status set to 901.
        Assert.Null(await Run(s => s.CancelAgvApplyOut("REQ12", "u1")));
        Assert.Equal("CallDelete", (await Manage(task.MANAGE_ID)).MANAGE_STATUS);
        Assert.Equal(901, (await Order(task.MANAGE_ID)).CONTROL_STATUS);

        // A request run to its end: at the AGV station the AGV takes the pallet to the request's target.
        await Store("M2A00013", 3221);
        // Item2 is the failure half of the (barcode, failure) result.
        Assert.Null((await Run(s => s.AgvApplyOut("REQ13", "RM0001", null, "1", "L6-2", "u1"))).Item2);
        var id = (await _program.Database.From<T_MANAGE_MAIN>().Where(t => t.REQUEST_NO == "REQ13").Single()).MANAGE_ID;
        // Completing at the AGV station removes the task, puts the stock in 22017, and sends one
        // agv request carrying the target and request number.
        Assert.Null(await Run(s => s.Complete(id)));
        Assert.Null(await Manage(id));
        Assert.Equal(22017, await StockCell("M2A00013"));
        var agv = Assert.Single(await Received("agv"));
        Assert.Equal(("L6-2", "REQ13"), ((string)agv["target"], (string)agv["requestNo"]));
    }

    [Fact]
    public async Task ReuploadHiWMS_reports_the_task_again()
    {
        // An outbound task from warehouse 2 with request number REQ13 and no tag.
        var id = await ApplyOut("M2A00013", 3211, "device:22123", "REQ13", null);

        // The returned message contains the request number, and one hiwms report is sent with
        // status "2".
        var (message, failure) = await Run(s => s.ReuploadHiWMS(id));
        Assert.Null(failure);
        Assert.Contains("REQ13", message);
        var sent = (await Received("hiwms")).Single();
        Assert.Equal(("REQ13", "M2A00013", "2"), ((string)sent["requestNo"], (string)sent["barcode"], (string)sent["status"]));
        // The resend is also logged as an interface record for the barcode.
        Assert.NotNull(await _program.Database.From<T_INTERFACE_RECORD>().Where(r => r.BARCODE == "M2A00013").Single());
    }

    [Fact]
    public async Task Emergency_sets_the_station_model_of_a_known_station()
    {
        // Station 12123 gets model "2" in the emergency table.
        Assert.Null(await Run(s => s.Emergency("12123", "2", 1)));
        Assert.Equal("2", (await _program.Database.From<T_WH_EMERGENCY>().Where(e => e.STATION_CODE == "12123").Single()).STATION_MODEL);
        // An unknown station is refused, and the failure names the StationCode property.
        Assert.Equal("StationCode", (await Run(s => s.Emergency("99999", "2", 1))).PropertyName);
    }

    [Fact]
    public async Task SetRollTaskByLocalComplete_sends_the_forced_roller_result()
    {
        var id = await NewInfeed("M2C00015");

        // Sends one hiwms request for the infeed's barcode with code "0".
        var (_, failure) = await Run(s => s.SetRollTaskByLocalComplete(id, 1));
        Assert.Null(failure);
        var sent = (await Received("hiwms")).Single();
        Assert.Equal(("M2C00015", "0"), ((string)sent["barcode"], (string)sent["code"]));
    }

    [Fact]
    public async Task CallDelete_asks_the_WCS_to_delete_a_sent_task_and_cancels_an_unsent_one()
    {
        var id = await NewInfeed("M2C00016");
        // A task whose order exists is not deleted but marked "CallDelete", with order status 901.
        Assert.Null(await Run(s => s.CallDelete(id)));
        Assert.Equal("CallDelete", (await Manage(id)).MANAGE_STATUS);
        Assert.Equal(901, (await Order(id)).CONTROL_STATUS);

        // A bypass has no control order: it is cancelled at once.
        var (bypass, _) = await Run(s => s.Bypass(new ViewModels.Task { Warehouse = 1, Barcode = "M2C00026", Original = 12226, Destination = 12123 }));
        // The bypass task itself is deleted at once.
        Assert.Null(await Run(s => s.CallDelete(bypass)));
        Assert.Null(await Manage(bypass));
    }

    [Fact]
    public async Task SetPriority_raises_the_task_and_its_order_to_10()
    {
        var id = await NewInfeed("M2C00017");

        // Priority 1 is requested, yet both the task and its order end at 10.
        Assert.Null(await Run(s => s.SetPriority(new ViewModels.Task { Id = id, Priority = 1 })));
        Assert.Equal(10, (await Manage(id)).MANAGE_PRIORITY);
        Assert.Equal(10, (await Order(id)).CONTROL_PRIORITY);
    }

    [Fact]
    public async Task AutoPalletOut_supplies_an_empty_pallet_to_each_supply_station()
    {
        // Empty pallets of materials 5 and 9, in warehouses 1 and 2 (cells 1211 and 3211).
        await Store("M2C00018", 1211, 5);
        await Store("M2A00018", 3211, 9);

        // One PalletOut task is made per station; sorted by id they go to 12123 and 22123, in
        // warehouse order.
        Assert.Null(await _program.Call<ITaskService, Failure>(s => s.AutoPalletOut()));
        var tasks = (await _program.Database.From<T_MANAGE_MAIN>().Where(t => t.MANAGE_TYPE == "PalletOut").OrderBy(t => t.MANAGE_ID).Select()).ToList();
        Assert.Equal(new[] { "M2C00018:12123", "M2A00018:22123" }, tasks.Select(t => $"{t.STOCK_BARCODE}:{t.END_CELL_ID}"));
        Assert.Equal(2, (await Order(tasks[0].MANAGE_ID)).CONTROL_FUNCTION);
        // The query-side service lists both tasks under quality "ok", which Store set on every
        // line.
        var listed = await _program.Call<Mirodor.Application.Query.Interfaces.ITaskService, IEnumerable<Mirodor.Application.Query.ViewModels.Task>>(s => s.GetTaskList(null, null, "ok", null, null, null, null, null, null, null, null));
        Assert.Equal(new[] { "ok", "ok" }, listed.Select(t => t.QualityState));
    }

    [Fact]
    public async Task Transfer_from_a_far_cell_first_averts_the_near_pallet()
    {
        // Two pallets in cells 1112 and 1111; the transfer moves the one in 1112.
        await Store("M1G00019", 1112);
        await Store("M1G00029", 1111);
        var (id, failure) = await Run(s => s.Transfer(new ViewModels.Task { Warehouse = 1, Barcode = "M1G00019", Destination = 2211 }));

        Assert.Null(failure);
        // The pallet in 1111 gets its own transfer tagged "@Avert", starting from its cell.
        var avert = await _program.Database.From<T_MANAGE_MAIN>().Where(t => t.STOCK_BARCODE == "M1G00029").Single();
        Assert.Equal(("Transfer", "@Avert", 1111), (avert.MANAGE_TYPE, avert.MANAGE_TAG, avert.START_CELL_ID));
        // The main transfer records the avert as its previous task and has no control order yet;
        // only the avert's order, function 3, is issued.
        Assert.Equal(avert.MANAGE_ID, (await Manage(id)).MANAGE_PREVIOUS);
        Assert.Equal(3, (await Order(avert.MANAGE_ID)).CONTROL_FUNCTION);
        Assert.Null(await Order(id));

        // Once the avert is done, the transfer is issued again with nothing before it.
        Assert.Null(await Run(s => s.Complete(avert.MANAGE_ID)));
        // The avert's end cell was read before completion, when the task row still existed.
        Assert.Equal(avert.END_CELL_ID, await StockCell("M1G00029"));
        // The transfer is issued again as a single task, now with no previous task and an order of
        // function 3.
        var again = await _program.Database.From<T_MANAGE_MAIN>().Where(t => t.STOCK_BARCODE == "M1G00019").Single();
        Assert.Null(again.MANAGE_PREVIOUS);
        Assert.Equal(3, (await Order(again.MANAGE_ID)).CONTROL_FUNCTION);
    }

    /// <summary>
    /// Shorthand that calls ITaskService through the fixture and returns whatever the call returns.
    /// </summary>
    private Task<T> Run<T>(Func<ITaskService, Task<T>> call) => _program.Call(call);

    /// <summary>A pallet of one line (1 piece of the material) put into a cell the way the program
    /// does it: inbound at its warehouse's infeed station, then a manual infeed.</summary>
    private async Task Store(string barcode, int cell, int material = 1)
    {
        // Warehouse comes from the thousands digit of the cell: 3211 gives 3, so warehouse 2,
        // while 1211 gives 1, so warehouse 1.
        var warehouse = cell / 1000 == 3 ? 2 : 1;
        // The infeed station follows from it: warehouse 1 gives 12201 and warehouse 2 gives 22201.
        var station = warehouse * 10000 + 2201;
        var line = new Stock.Line { Material = material, Quantity = 1, QualityState = "ok", InboundTime = DateTime.Now, InventoryTime = DateTime.Now };
        // The line sets a quality state and both times, which the query test on AutoPalletOut
        // reads back as "ok".
        Assert.Null(await _program.Call<IStockService, Failure>(s => s.Inbound(new Stock { Barcode = barcode, Lines = new[] { line } }, true, station)));
        // Manual = true stores the pallet at once, with no task or order, as the by-hand infeed
        // test shows.
        var (_, failure) = await Run(s => s.Infeed(new ViewModels.Task { Warehouse = warehouse, Barcode = barcode, Original = station, Destination = cell, Manual = true }));
        Assert.Null(failure);
        // Checks that the pallet really sits in the requested cell before the test goes on.
        Assert.Equal(cell, await StockCell(barcode));
    }

    private async Task<int> NewInfeed(string barcode)
    {
        // An automatic infeed at station 12201 leaves a live task for the tests of task commands
        // to act on.
        var (id, failure) = await Run(s => s.Infeed(new ViewModels.Task { Warehouse = 1, Barcode = barcode, Original = 12201 }));
        Assert.Null(failure);
        return id;
    }

    /// <summary>A stored pallet of material 1 in the cell, applied out to the destination.</summary>
    private async Task<int> ApplyOut(string barcode, int cell, object destination, string requestNo, string tag)
    {
        await Store(barcode, cell);
        // The warehouse is derived from the cell as in Store; destination is an object so callers
        // can pass a number or a "device:" string.
        var (id, failure) = await Run(s => s.ApplyOut(new ViewModels.Task { Warehouse = cell / 1000 == 3 ? 2 : 1, Materials = new[] { 1 }, Destination = destination, Transaction = "ApplyOut", RequestNo = requestNo, Tag = tag }));
        Assert.Null(failure);
        return id;
    }

    /// <summary>
    /// Null once the task has been deleted, which is how completion and cancel are checked.
    /// </summary>
    private Task<T_MANAGE_MAIN> Manage(int id) => _program.Database.From<T_MANAGE_MAIN>().Where(t => t.MANAGE_ID == id).Single();

    /// <summary>
    /// Null when the task has no control order, as for a held transfer.
    /// </summary>
    private Task<T_IO_CONTROL> Order(int id) => _program.Database.From<T_IO_CONTROL>().Where(c => c.MANAGE_ID == id).Single();

    private Task<T_WH_CELL> Cell(int id) => _program.Database.From<T_WH_CELL>().Where(c => c.CELL_ID == id).Single();

    /// <summary>
    /// Newest record first, by descending RECORD_ID; Single then returns that record even when the
    /// pallet has more than one.
    /// </summary>
    private Task<T_RECORD_MAIN> Record(string barcode) => _program.Database.From<T_RECORD_MAIN>().Where(r => r.STOCK_BARCODE == barcode).OrderBy(r => r.RECORD_ID, Mirodor.Infrastructure.Database.SortOrder.Desc).Single();

    /// <summary>
    /// Null-conditional, so a pallet with no storage row gives null instead of throwing.
    /// </summary>
    private async Task<int?> StockCell(string barcode) =>
        (await _program.Database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == barcode).Single())?.CELL_ID;

    /// <summary>The bodies of the requests the stand-in received for an outside system.</summary>
    private async Task<List<JsonNode>> Received(string system) =>
        JsonNode.Parse(await _program.Http.GetStringAsync($"{_program.Stub}/received?system={system}")).AsArray()
            .Select(r => JsonNode.Parse((string)r["body"])).ToList();

    /// <summary>
    /// JSON body with a UTF-8 application/json content type, as the feedback route is posted.
    /// </summary>
    private static StringContent JsonContent(string json) => new(json, System.Text.Encoding.UTF8, "application/json");
}
