/*
 * Tests the stock and interface-log command services against the running program. Each test calls
 * a service through _program.Call, then reads the rows it left in the storage, storage-list and
 * record tables by barcode. Most tests first inbound a pallet into cell 1111 through the Inbound
 * helper, then apply the one operation under test to it. All tests share the "Program" collection,
 * so xUnit runs them one at a time against the same database. InitializeAsync resets that database
 * first, so each test starts from the seed.
 */
using Mirodor.Application.Command.Interfaces;
using Failure = Mirodor.Application.Command.ViewModels.Failure;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using ViewModels = Mirodor.Application.Command.ViewModels;

namespace Mirodor.Tests.Jobs;

/// <summary>
/// One test a Stock or interface-log job (shared/JOBS.md 24-29), through IStockService and
/// IInterfaceService in the program's own composition, from the seed. HiWMS is the stand-in.
/// JOBS.md 28 (the Stock shared services) is reached through the Task and WCS job tests.
/// </summary>
[Collection("Program")]
public sealed class StockJobsTests : IAsyncLifetime
{
    /// <summary>
    /// Shared fixture of the "Program" collection, handed to each test class in it by xUnit through
    /// the constructor.
    /// </summary>
    private readonly ProgramFixture _program;

    public StockJobsTests(ProgramFixture program) => _program = program;

    /// <summary>
    /// Reset runs before every test, so rows written earlier can't break the Single() reads and the
    /// exact counts below.
    /// </summary>
    public Task InitializeAsync() => _program.Reset();

    /// <summary>
    /// Nothing to undo here, because the next test's InitializeAsync resets the database anyway.
    /// </summary>
    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Material defaults to 1 and batch to null, so Line(10, "B1") is ten units of material 1 in
    /// batch B1.
    /// </summary>
    private static ViewModels.Stock.Line Line(decimal quantity, string batch = null, int material = 1) =>
        new() { Material = material, Quantity = quantity, Batch = batch };

    /// <summary>
    /// Operator is fixed at 1, and an empty lines array is passed as given when no lines are
    /// listed.
    /// </summary>
    private static ViewModels.Stock Pallet(string barcode, params ViewModels.Stock.Line[] lines) =>
        new() { Barcode = barcode, Lines = lines, Operator = 1 };

    /// <summary>
    /// Puts the pallet straight into cell 1111, with null as the second argument; a null result
    /// means success, otherwise the Failure carries the message.
    /// </summary>
    private Task<Failure> Inbound(string barcode, params ViewModels.Stock.Line[] lines) =>
        _program.Call<IStockService, Failure>(s => s.Inbound(Pallet(barcode, lines), null, 1111));

    /// <summary>
    /// Single yields null when no row matches, which the tests use to prove that a pallet was
    /// removed or never written.
    /// </summary>
    private Task<T_STORAGE_MAIN> Storage(string barcode) => _program.Database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == barcode).Single();

    private async Task<List<T_STORAGE_LIST>> Lines(string barcode)
    {
        // Lines are reached through the storage id, so the pallet must exist: a null storage here
        // would throw on the next line.
        var storage = await Storage(barcode);
        // Ordering by the list id gives a stable order, so tests can compare quantities by
        // position.
        return (await _program.Database.From<T_STORAGE_LIST>().Where(l => l.STORAGE_ID == storage.STORAGE_ID).OrderBy(l => l.STORAGE_LIST_ID).Select()).ToList();
    }

    /// <summary>The latest record of the pallet with its lines' quantities, e.g. "10,5".</summary>
    private async Task<(T_RECORD_MAIN Main, string Quantities)> Record(string barcode)
    {
        // A pallet gets one record per operation, so descending RECORD_ID picks the newest one;
        // First throws if the pallet has none.
        var main = (await _program.Database.From<T_RECORD_MAIN>().Where(r => r.STOCK_BARCODE == barcode).OrderBy(r => r.RECORD_ID, SortOrder.Desc).Select()).First();
        var lines = await _program.Database.From<T_RECORD_LIST>().Where(l => l.RECORD_ID == main.RECORD_ID).OrderBy(l => l.RECORD_LIST_ID).Select();
        // G29 drops trailing zeros of a decimal, so lines of 10.00 and 5 join to "10,5".
        return (main, string.Join(",", lines.Select(l => l.QTY.Value.ToString("G29"))));
    }

    [Fact]
    public async Task Inbound_places_the_pallet_and_records_it_once()
    {
        Assert.Null(await Inbound("M2C00001", Line(10, "B1"), Line(5, "B2")));

        Assert.Equal(1111, (await Storage("M2C00001")).CELL_ID);
        Assert.Equal(new[] { 10m, 5m }, (await Lines("M2C00001")).Select(l => l.QTY.Value));
        var (record, quantities) = await Record("M2C00001");
        // The inbound record ends at cell 1111 and lists both line quantities in order.
        Assert.Equal(("Inbound", 1111, "10,5"), (record.RECORD_TYPE, record.END_CELL_ID.Value, quantities));
        // A second inbound of a barcode that already holds stock is refused with a message naming
        // the barcode, which keeps one storage row per barcode.
        Assert.Equal("托盘[M2C00001]已有库存", (await Inbound("M2C00001", Line(1))).ErrorMessage);
    }

    [Fact]
    public async Task Outbound_takes_lines_off_refuses_too_much_and_takes_the_whole_pallet()
    {
        await Inbound("M2C00002", Line(10, "B1"), Line(5, "B2"));

        // Taking 4 from batch B1 touches that line only: 10 becomes 6 while B2 keeps 5, and the
        // record lists just the 4 taken.
        Assert.Null(await _program.Call<IStockService, Failure>(s => s.Outbound(Pallet("M2C00002", Line(4, "B1")))));
        Assert.Equal(new[] { 6m, 5m }, (await Lines("M2C00002")).Select(l => l.QTY.Value));
        var (record, quantities) = await Record("M2C00002");
        Assert.Equal(("Outbound", "4"), (record.RECORD_TYPE, quantities));

        // Asking for 7 when 6 remain is refused, and the message starts with both quantities; the
        // lines still read 6 and 5 afterwards, so the refused call changed nothing.
        Assert.StartsWith("出库数量(7)大于库存数量(6", (await _program.Call<IStockService, Failure>(s => s.Outbound(Pallet("M2C00002", Line(7, "B1"))))).ErrorMessage);
        Assert.Equal(new[] { 6m, 5m }, (await Lines("M2C00002")).Select(l => l.QTY.Value));
        // A pallet given with no lines takes the whole pallet out, and its storage row is gone
        // afterwards.
        Assert.Null(await _program.Call<IStockService, Failure>(s => s.Outbound(Pallet("M2C00002"))));
        Assert.Null(await Storage("M2C00002"));
    }

    [Fact]
    public async Task Update_replaces_the_lines()
    {
        await Inbound("M2C00003", Line(10, "B1"), Line(5, "B2"));

        // Update replaces the lines rather than merging them: both B1 and B2 disappear and only B3
        // is left.
        Assert.Null(await _program.Call<IStockService, Failure>(s => s.Update(Pallet("M2C00003", Line(7, "B3")))));

        Assert.Equal(new[] { "B3" }, (await Lines("M2C00003")).Select(l => l.GOODS_BATCH_NO));
        var (record, quantities) = await Record("M2C00003");
        // The update record takes the pallet's current cell as its start cell and lists only the
        // new quantity.
        Assert.Equal(("Update", 1111, "7"), (record.RECORD_TYPE, record.START_CELL_ID.Value, quantities));
    }

    [Fact]
    public async Task Combine_adds_the_lines_to_the_pallet()
    {
        await Inbound("M2C00004", Line(10, "B1"));

        // The first pallet line of 10 stays and the 3 is added as a second line; STORAGE_FULL ends
        // up true, matching the true passed here.
        Assert.Null(await _program.Call<IStockService, Failure>(s => s.Combine(Pallet("M2C00004", Line(3, "B2")), true, null)));

        Assert.Equal(new[] { 10m, 3m }, (await Lines("M2C00004")).Select(l => l.QTY.Value));
        // Storage is queried twice, once for each element of the tuple.
        Assert.Equal((1111, true), ((await Storage("M2C00004")).CELL_ID.Value, (await Storage("M2C00004")).STORAGE_FULL.Value));
        Assert.Equal("Combine", (await Record("M2C00004")).Main.RECORD_TYPE);
    }

    [Fact]
    public async Task Inventory_sets_the_counted_quantities_and_drops_lines_counted_zero()
    {
        await Inbound("M2C00005", Line(10, "B1"), Line(5, "B2"));

        // B1 is counted as 8 and B2 as 0: the zero line is dropped, the other gets an inventory
        // time, and the record still lists both counts as "8,0".
        Assert.Null(await _program.Call<IStockService, Failure>(s => s.Inventory(Pallet("M2C00005", Line(8, "B1"), Line(0, "B2")))));

        var line = Assert.Single(await Lines("M2C00005"));
        Assert.Equal((8m, true), (line.QTY.Value, line.INVENTORY_TIME.HasValue));
        var (record, quantities) = await Record("M2C00005");
        Assert.Equal(("Inventory", "8,0"), (record.RECORD_TYPE, quantities));
    }

    [Fact]
    public async Task PalletIn_registers_the_pallet_at_its_destination()
    {
        // Places the pallet directly in cell 12226 with the full flag false; the named argument
        // sets material 5 and keeps batch null.
        Assert.Null(await _program.Call<IStockService, Failure>(s => s.PalletIn(Pallet("M2C00006", Line(1, material: 5)), false, 12226)));

        Assert.Equal((12226, false), ((await Storage("M2C00006")).CELL_ID.Value, (await Storage("M2C00006")).STORAGE_FULL.Value));
        Assert.Equal(5, (await Lines("M2C00006")).Single().GOODS_ID);
        var record = (await Record("M2C00006")).Main;
        Assert.Equal(("PalletIn", 12226), (record.RECORD_TYPE, record.END_CELL_ID.Value));
    }

    [Fact]
    public async Task ScanInbound_returns_the_request_id_the_stock_and_its_record_carry()
    {
        // ScanInbound returns a generated id next to its failure, and is called with both optional
        // arguments null.
        var (id, failure) = await _program.Call<IStockService, (string, Failure)>(s => s.ScanInbound(Pallet("M2C00007", Line(2)), null, null));

        Assert.Null(failure);
        // The id starts with "IN" and is stored as REQUEST_NO on the storage row and on its record
        // alike.
        Assert.StartsWith("IN", id);
        Assert.Equal(id, (await Storage("M2C00007")).REQUEST_NO);
        var record = (await Record("M2C00007")).Main;
        Assert.Equal(("ScanInbound", id), (record.RECORD_TYPE, record.REQUEST_NO));
    }

    /// <summary>
    /// The request number is "REQ-" plus the barcode, and the one batch carries material code
    /// RM0001, quantity "5" as a string and serial "S-" plus the barcode.
    /// </summary>
    private Task<(string, Failure)> AgvApplyIn(string barcode, string target) =>
        _program.Call<IStockService, (string, Failure)>(s => s.AgvApplyIn("REQ-" + barcode, barcode, "张三", target,
            new[] { new ViewModels.Batch { serialno = "S-" + barcode, materialCode = "RM0001", quantity = "5", qualityState = "ok" } }));

    [Fact]
    public async Task AgvApplyIn_registers_the_pallet_at_the_agv_area_for_the_asrs_or_a_flat_store_bypass()
    {
        // On success the request number comes back unchanged, and both "ASRS" and "L6-2" are
        // accepted as targets.
        Assert.Equal(("REQ-M2A00001", null), await AgvApplyIn("M2A00001", "ASRS"));
        Assert.Equal(("REQ-M2A00002", null), await AgvApplyIn("M2A00002", "L6-2"));

        var asrs = await Storage("M2A00001");
        // The pallet gets an apply-in area and the request number, but no cell and, for the ASRS
        // target, no tag.
        Assert.Equal((300000, "REQ-M2A00001", null, null), (asrs.APPLYIN_AREA.Value, asrs.REQUEST_NO, asrs.CELL_ID, asrs.STORAGE_TAG));
        var line = (await Lines("M2A00001")).Single();
        // The batch becomes material 1 with quantity 5 parsed from the string, and its serial
        // number is stored as the batch number.
        Assert.Equal((1, 5m, "S-M2A00001"), (line.GOODS_ID.Value, line.QTY.Value, line.GOODS_BATCH_NO));
        // For the L6-2 target the tag holds JSON naming the destination.
        Assert.Contains("\"destination\":270002", (await Storage("M2A00002")).STORAGE_TAG);
        // The record type is "ApplyIn", not the name of the service method.
        Assert.Equal("ApplyIn", (await Record("M2A00001")).Main.RECORD_TYPE);
    }

    [Fact]
    public async Task AgvApplyIn_refuses_an_unknown_target()
    {
        var (_, failure) = await AgvApplyIn("M2A00003", "L9-9");

        // An unknown target is refused with a message naming it, and no storage row is written.
        Assert.Equal("目标地址(L9-9)不正确，请检查", failure.ErrorMessage);
        Assert.Null(await Storage("M2A00003"));
    }

    [Fact]
    public async Task ApplyIn_registers_the_pallet_with_a_line_a_bill_at_the_inbound_source()
    {
        // The lines carry bills but no material or quantity, and only the first names a post user.
        var stock = Pallet("M2A00004", new ViewModels.Stock.Line { Bill = "SFC1", Postuser = "李四", QualityState = "ok" }, new ViewModels.Stock.Line { Bill = "SFC2" });

        var (id, failure) = await _program.Call<IStockService, (string, Failure)>(s => s.ApplyIn(stock, null, null));

        Assert.Null(failure);
        var storage = await Storage("M2A00004");
        // Registered at a different apply-in area than AgvApplyIn, with the returned id as request
        // number.
        Assert.Equal((210000, id), (storage.APPLYIN_AREA.Value, storage.REQUEST_NO));
        // Both lines come back with the first line's post user, in bill order.
        Assert.Equal(new[] { ("SFC1", "李四"), ("SFC2", "李四") }, (await Lines("M2A00004")).Select(l => (l.GOODS_BILL_NO, l.POST_USER)));
    }

    [Fact]
    public async Task SetRollResult_sets_the_quality_state_of_the_batch()
    {
        await Inbound("M2C00008", Line(10, "B8"), Line(5, "B9"));

        // Result "1" with a remark marks the B8 line "ng" and stores the remark, while the B9 line
        // keeps null for both.
        Assert.Null(await _program.Call<IStockService, Failure>(s => s.SetRollResult("B8", "1", "外观不良", 1)));

        var lines = await Lines("M2C00008");
        Assert.Equal((("ng", "外观不良"), (null, null)), ((lines[0].GOODS_QC_STATE, lines[0].STORAGE_LIST_REMARK), (lines[1].GOODS_QC_STATE, lines[1].STORAGE_LIST_REMARK)));
        // A batch that no line holds is refused with a message naming it.
        Assert.Equal("批次[B7]没有库存", (await _program.Call<IStockService, Failure>(s => s.SetRollResult("B7", "0", null, 1))).ErrorMessage);
    }

    [Fact]
    public async Task SetQcStatus_freezes_the_filtered_lines_and_returns_how_many_barcodes()
    {
        await Inbound("M2C00009", Line(10, "B1"));
        // A second pallet in cell 1121 also holds B1, so the batch filter matches lines on two
        // barcodes.
        await _program.Call<IStockService, Failure>(s => s.Inbound(Pallet("M2C00010", Line(4, "B1"), Line(4, "B2")), null, 1121));

        // Only the batch filter is set among the optional arguments; the count returned is the
        // number of barcodes touched, 2.
        var (count, failure) = await _program.Call<IStockService, (int, Failure)>(s => s.SetQcStatus(1, "freeze", 1, "B1", null, null, null, null, null, null, null));

        Assert.Equal((2, null), (count, failure));
        // Freezing sets STORAGE_LIST_FLAG to false on the B1 lines only, while the B2 line keeps
        // true.
        Assert.Equal(new bool?[] { false }, (await Lines("M2C00009")).Select(l => l.STORAGE_LIST_FLAG));
        Assert.Equal(new bool?[] { false, true }, (await Lines("M2C00010")).Select(l => l.STORAGE_LIST_FLAG));
        // Without a filter the refusal comes back as the route's JSON.
        var refused = await _program.Http.PostAsync($"{_program.App.Urls.First()}/api/command/Stock/SetQcStatus", new StringContent("{\"operator\":1,\"operation\":\"unfreeze\"}"));
        // The route answers with a success status even though the call is refused, and the message
        // arrives in the body.
        Assert.True(refused.IsSuccessStatusCode);
        Assert.Contains("至少需要一个筛选条件", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ChangeStorageProperty_freezes_and_unfreezes_the_serial_number()
    {
        await Inbound("M2C00011", Line(10, "S1"), Line(5, "S2"));
        // Matches by serial number, which the Line helper stored as the batch number "S1".
        Task<Failure> Change(string status) => _program.Call<IStockService, Failure>(s => s.ChangeStorageProperty("REQ1", new ViewModels.Batch { serialno = "S1" }, status));

        // Status "1" freezes S1 (flag false) and "0" sets it back to true, while S2 stays true
        // throughout.
        Assert.Null(await Change("1"));
        Assert.Equal(new bool?[] { false, true }, (await Lines("M2C00011")).Select(l => l.STORAGE_LIST_FLAG));
        Assert.Null(await Change("0"));
        Assert.Equal(new bool?[] { true, true }, (await Lines("M2C00011")).Select(l => l.STORAGE_LIST_FLAG));
    }

    [Fact]
    public async Task BatchReFeedback_resends_the_failed_feedback_and_names_an_unknown_id()
    {
        // A feedback HiWMS could not take earlier, as SendOutToHiWMS keeps it.
        var id = (int)await _program.Database.Insert(new T_ERROR_FEEDBACK
        {
            METHOD = "feedback", REQUEST_NO = "REQ1", BARCODE = "M2C00012", RESULT = "Fail", FEEDBACK_COUNT = 1, START_TIME = DateTime.Now,
            PARAM_IN = "{\"transaction\":\"PalletOut\",\"barcode\":\"M2C00012\",\"requestNo\":\"REQ1\",\"status\":\"2\"}",
        });
        // Clearing the received log first means the check at the end only sees the resend.
        await _program.Http.DeleteAsync($"{_program.Stub}/received");

        // The second id doesn't exist: the failure names it, yet the known id is still resent,
        // marked "Success" and its count raised from 1 to 2.
        var failure = await _program.Call<IStockService, Failure>(s => s.BatchReFeedback(new[] { id, id + 1 }));

        Assert.Equal($"错误反馈[{id + 1}]不存在", failure.ErrorMessage);
        var feedback = await _program.Database.From<T_ERROR_FEEDBACK>().Where(f => f.ID == id).Single();
        Assert.Equal(("Success", 2), (feedback.RESULT, feedback.FEEDBACK_COUNT.Value));
        Assert.Contains("M2C00012", await _program.Http.GetStringAsync($"{_program.Stub}/received?system=hiwms"));
    }

    /// <summary>
    /// Logs an inbound record with the given create time; every other field is fixed.
    /// </summary>
    private Task<Failure> Append(string barcode, DateTime created) =>
        _program.Call<IInterfaceService, Failure>(s => s.Append(new ViewModels.InterfaceRecord
        {
            DIRECTION = "0", METHOD = "AgvApplyIn", BARCODE = barcode, PARAM_IN = "{}", PARAM_OUT = "{}", RESULT = "Success", CREATE_TIME = created,
        }));

    [Fact]
    public async Task Append_logs_an_interface_record()
    {
        // With a default create time the stored row still has one, and a RESULT of "Success" is
        // stored as SUCCESS 1.
        Assert.Null(await Append("M2C00013", default));

        var record = await _program.Database.From<T_INTERFACE_RECORD>().Where(r => r.BARCODE == "M2C00013").Single();
        Assert.Equal(("0", "AgvApplyIn", 1, true), (record.DIRECTION, record.METHOD, record.SUCCESS.Value, record.CREATE_TIME.HasValue));
    }

    [Fact]
    public async Task Clear_purges_the_records_older_than_the_months()
    {
        // One record four months old and one two months old, on either side of the three-month
        // limit.
        await Append("M2C00014", DateTime.Now.AddMonths(-4));
        await Append("M2C00015", DateTime.Now.AddMonths(-2));

        // Clear("3") drops the older record, and the table holds exactly the two-month one
        // afterwards.
        Assert.Null(await _program.Call<IInterfaceService, Failure>(s => s.Clear("3")));

        Assert.Equal(new[] { "M2C00015" }, (await _program.Database.From<T_INTERFACE_RECORD>().Select()).Select(r => r.BARCODE));
        // A limit of "0" months is refused.
        Assert.NotNull(await _program.Call<IInterfaceService, Failure>(s => s.Clear("0")));
    }
}
