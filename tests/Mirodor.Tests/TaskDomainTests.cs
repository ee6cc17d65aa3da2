/*
 * Exercises the task commands end to end against a live database, dispatching each command through
 * the command bus of a service provider composed like the host and reading back the notifications
 * it raised. Table rows are inspected and changed with raw SQL on separate connections, apart from
 * the command bus. xUnit builds a fresh instance for each test, calling InitializeAsync before it
 * and DisposeAsync after it. InitializeAsync snapshots cell, path and emergency-station columns,
 * and the tests record every barcode they touch. DisposeAsync then deletes everything tied to
 * those barcodes and writes the snapshot back.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Mirodor.Domain;
using Mirodor.Domain.Task.Commands;
using Mirodor.Infrastructure.Configuration.IExtensions;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Soap.IExtensions;
using MySqlConnector;

namespace Mirodor.Tests;

/// <summary>
/// The Task domain's rules against MariaDB with the seed, the Task, Stock, Wcs and Material domains
/// composed the way the host composes them. Each test puts its own pallets into stock and removes
/// them with their tasks, records and control orders afterwards; cell, path and emergency-station
/// states are put back as they were.
/// </summary>
public class TaskDomainTests : IAsyncLifetime
{
    /// <summary>
    /// Built once and shared by every test; isolation comes from the fresh scope each helper opens,
    /// not from the provider itself.
    /// </summary>
    private static readonly ServiceProvider Provider = Compose();
    /// <summary>
    /// Barcodes whose rows DisposeAsync deletes; a test adds a barcode here even when it never
    /// stocks it, so anything a command writes for it is still removed.
    /// </summary>
    private readonly List<string> _barcodes = new();
    /// <summary>
    /// Whole-row snapshots keyed by column name, later turned straight into UPDATE parameters by
    /// Args.
    /// </summary>
    private List<Dictionary<string, object>> _cells, _paths, _stations;

    private static ServiceProvider Compose()
    {
        // Registration order puts configuration, logging and the database before the four domains.
        // Each domain registers itself in its DependencyInjection constructor, so the constructed
        // objects are discarded.
        var services = new ServiceCollection();
        // Nothing listens here: a call out (LED, HiWMS) fails and is only recorded.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Outside:Led"] = "http://127.0.0.1:9/led", ["Outside:HiWms"] = "http://127.0.0.1:9/hiwms", ["Outside:Agv"] = "http://127.0.0.1:9/agv",
        }).Build());
        services.AddLogging();
        // Scoped, so each scope opened by Run or Avert gets its own DefaultDb over the test
        // connection string.
        services.AddScoped<IDefaultDb>(_ => new DefaultDb(TestDatabase.ConnectionString));
        services.AddConfiguration();
        services.AddSoap();
        new Mirodor.Domain.Task.DependencyInjection(services);
        new Mirodor.Domain.Stock.DependencyInjection(services);
        new Mirodor.Domain.Wcs.DependencyInjection(services);
        new Mirodor.Domain.Material.DependencyInjection(services);
        return services.BuildServiceProvider();
    }

    public async Task InitializeAsync()
    {
        // Only these columns are snapshotted and restored; anything else a test changes in
        // T_WH_CELL stays changed.
        _cells = await Rows("SELECT CELL_ID, LOCK_STATUS, CELL_STATUS, RUN_STATUS, CELL_TAG FROM T_WH_CELL");
        _paths = await Rows("SELECT PATH_ID, PATH_STATUS FROM T_WH_PATH");
        _stations = await Rows("SELECT EMERGENCY_ID, STATION_MODEL, STATION_STATUS, UPDATE_TIME FROM T_WH_EMERGENCY");
    }

    public async Task DisposeAsync()
    {
        // For each barcode, task and control rows are deleted first, then records, storage, and
        // interface rows.
        foreach (var barcode in _barcodes)
        {
            var b = new Dictionary<string, object> { ["@b"] = barcode };
            await Exec("DELETE FROM T_MANAGE_MAIN WHERE STOCK_BARCODE = @b", b);
            await Exec("DELETE FROM T_IO_CONTROL WHERE STOCK_BARCODE = @b", b);
            // List rows are found through their main rows, so each list is deleted before its main
            // table; the reverse order would leave list rows this query can no longer reach.
            await Exec("DELETE FROM T_RECORD_LIST WHERE RECORD_ID IN (SELECT RECORD_ID FROM T_RECORD_MAIN WHERE STOCK_BARCODE = @b)", b);
            await Exec("DELETE FROM T_RECORD_MAIN WHERE STOCK_BARCODE = @b", b);
            await Exec("DELETE FROM T_STORAGE_LIST WHERE STORAGE_ID IN (SELECT STORAGE_ID FROM T_STORAGE_MAIN WHERE STOCK_BARCODE = @b)", b);
            await Exec("DELETE FROM T_STORAGE_MAIN WHERE STOCK_BARCODE = @b", b);
            await Exec("DELETE FROM T_INTERFACE_RECORD WHERE BARCODE = @b", b);
        }
        // Every snapshotted cell is written back, including cells no test touched, which undoes
        // direct locks, disables, tags and status changes made by commands.
        foreach (var c in _cells)
            await Exec("UPDATE T_WH_CELL SET LOCK_STATUS = @LOCK_STATUS, CELL_STATUS = @CELL_STATUS, RUN_STATUS = @RUN_STATUS, CELL_TAG = @CELL_TAG WHERE CELL_ID = @CELL_ID", Args(c));
        foreach (var p in _paths) await Exec("UPDATE T_WH_PATH SET PATH_STATUS = @PATH_STATUS WHERE PATH_ID = @PATH_ID", Args(p));
        // STATION_MODEL, STATION_STATUS and UPDATE_TIME are written back from the snapshot,
        // undoing what EmergencyStation changes.
        foreach (var s in _stations)
            await Exec("UPDATE T_WH_EMERGENCY SET STATION_MODEL = @STATION_MODEL, STATION_STATUS = @STATION_STATUS, UPDATE_TIME = @UPDATE_TIME WHERE EMERGENCY_ID = @EMERGENCY_ID", Args(s));
    }

    [Fact]
    public async Task NoFreeCell()
    {
        // Every cell has spec 1: an infeed of spec 2 finds none and creates nothing.
        await Stock("M2CT101", 12201);
        // Original accepts the "device:" string form here and a bare number below; Id stays 0 when
        // no task is saved.
        var infeed = new InfeedCommand { Warehouse = 1, Barcode = "M2CT101", Spec = 2, Original = "device:12201" };
        Assert.Equal(new[] { "Destination:未找到可用货位" }, await Run(infeed));
        Assert.Equal(0, infeed.Id);
        Assert.Empty(await Tasks("M2CT101"));

        // A given destination is checked instead: a full cell is refused.
        await Stock("M2CT102", 1211);
        // Stocking M2CT102 makes cell 1211, named 01-02-01-01-1, Full, so naming it as destination
        // is refused before any cell search.
        Assert.Equal(new[] { "Destination:目标位置不正确" }, await Run(new InfeedCommand { Warehouse = 1, Barcode = "M2CT101", Original = 12201, Destination = "name:01-02-01-01-1" }));
    }

    [Fact]
    public async Task PalletAlreadyHasTask()
    {
        await Stock("M1GT201", 1211);
        // The first outfeed passes, is saved with a positive Id and leaves a task row that every
        // later command for the barcode runs into.
        var outfeed = new OutfeedCommand { Warehouse = 1, Barcode = "M1GT201", Destination = "device:12123" };
        Assert.Empty(await Run(outfeed));
        Assert.True(outfeed.Id > 0);

        const string busy = "Barcode:托盘正在执行任务";
        // Each command kind yields the same single notification, and the count of task rows stays
        // at one.
        Assert.Equal(new[] { busy }, await Run(new OutfeedCommand { Warehouse = 1, Barcode = "M1GT201", Destination = "device:12123" }));
        Assert.Equal(new[] { busy }, await Run(new TransferCommand { Warehouse = 1, Barcode = "M1GT201", Destination = "name:02-02-01-01-1" }));
        Assert.Equal(new[] { busy }, await Run(new PalletOutCommand { Warehouse = 1, Barcode = "M1GT201", Destination = 12123 }));
        Assert.Equal(new[] { busy }, await Run(new InfeedCommand { Warehouse = 1, Barcode = "M1GT201", Original = "device:12201" }));
        Assert.Single(await Tasks("M1GT201"));
    }

    [Fact]
    public async Task BarcodeNotInStock()
    {
        // Never stocked, so every command below fails its stock lookup.
        _barcodes.Add("M1GT301");
        const string none = "Barcode:库存不存在";
        Assert.Equal(new[] { none }, await Run(new OutfeedCommand { Warehouse = 1, Barcode = "M1GT301", Destination = "device:12123" }));
        Assert.Equal(new[] { none }, await Run(new PalletOutCommand { Warehouse = 1, Barcode = "M1GT301", Destination = 12123 }));
        Assert.Equal(new[] { none }, await Run(new TransferCommand { Warehouse = 1, Barcode = "M1GT301", Destination = "name:02-02-01-01-1" }));
        Assert.Equal(new[] { none }, await Run(new DirectOutboundCommand { Warehouse = 1, Barcode = "M1GT301", Destination = "device:12123" }));
        // A barcode the validator refuses never reaches the stock lookup.
        Assert.Equal(new[] { "Barcode:条码格式不正确" }, await Run(new OutfeedCommand { Warehouse = 1, Barcode = "M1G", Destination = "device:12123" }));
        Assert.Empty(await Tasks("M1GT301"));
    }

    [Fact]
    public async Task CellBlocked()
    {
        await Stock("M1GT401", 1221);
        // Disable reports true because 01-02-02-01-1 (cell 1221, holding the pallet) was enabled
        // before.
        Assert.Equal(new bool?[] { true }, (await Disable("01-02-02-01-1")).States);
        Assert.Equal(new[] { "Barcode:库存位置不合法" }, await Run(new OutfeedCommand { Warehouse = 1, Barcode = "M1GT401", Destination = "device:12123" }));
        Assert.Equal(new[] { "Barcode:库存位置不合法" }, await Run(new TransferCommand { Warehouse = 1, Barcode = "M1GT401", Destination = "name:02-02-01-01-1" }));

        // Enabled again, the pallet may leave, but not into a locked or a disabled cell.
        await Run(new EnableCommand { Warehouse = 1, Cells = new[] { "01-02-02-01-1" } });
        // Locked by direct SQL rather than by a command; DisposeAsync puts the lock status back.
        await Exec("UPDATE T_WH_CELL SET LOCK_STATUS = '1' WHERE CELL_ID = 2211");
        Assert.Equal(new[] { "Destination:目标位置不正确" }, await Run(new TransferCommand { Warehouse = 1, Barcode = "M1GT401", Destination = "name:02-02-01-01-1" }));
        await Disable("02-02-02-01-1");
        // Destination is given as the numeric cell id here instead of a "name:" string.
        Assert.Equal(new[] { "Destination:目标位置不正确" }, await Run(new TransferCommand { Warehouse = 1, Barcode = "M1GT401", Destination = 2221 }));
        Assert.Empty(await Tasks("M1GT401"));
    }

    [Fact]
    public async Task PathFaulty()
    {
        // Area 110000's cache is a Trans group: the out station comes from the laneway's paths.
        await Stock("M1GT501", 1211);
        // Every outfeed path of laneway 1 is disabled; the _paths snapshot restores them
        // afterwards.
        await Exec("UPDATE T_WH_PATH SET PATH_STATUS = 'Disabled' WHERE PATH_TYPE = 'Outfeed' AND CELL_LANEWAY = 1");
        Assert.Equal(new[] { "Destination:设备故障导致无法出库" }, await Run(new OutfeedCommand { Warehouse = 1, Barcode = "M1GT501", Destination = 110000 }));
        // The long 110000L reaches the same check as the int form above.
        Assert.Equal(new[] { "Destination:设备故障导致无法出库" }, await Run(new PalletOutCommand { Warehouse = 1, Barcode = "M1GT501", Destination = 110000L }));
        // A refused outfeed leaves the source cell's lock status at "0".
        Assert.Equal("0", (await Rows("SELECT LOCK_STATUS FROM T_WH_CELL WHERE CELL_ID = 1211")).Single()["LOCK_STATUS"]);

        // No path at all from laneway 3 into area 110000.
        await Stock("M1GT502", 3211);
        // Warehouse 2 this time, for the pallet in cell 3211.
        Assert.Equal(new[] { "Destination:未找到出库站台" }, await Run(new OutfeedCommand { Warehouse = 2, Barcode = "M1GT502", Destination = 110000 }));
        Assert.Empty(await Tasks("M1GT501"));
        Assert.Empty(await Tasks("M1GT502"));
    }

    [Fact]
    public async Task ManualCompletion()
    {
        // A manual transfer is completed at once: no control order, the stock and the cells follow.
        await Stock("M1GT601", 1211);
        // Destination 02-02-01-01-1 is cell 2211, as the storage row below shows.
        var transfer = new TransferCommand { Warehouse = 1, Barcode = "M1GT601", Destination = "name:02-02-01-01-1", Manual = true };
        Assert.Empty(await Run(transfer));
        Assert.True(transfer.Id > 0);
        Assert.Empty(await Tasks("M1GT601"));
        Assert.Empty(await Controls("M1GT601"));
        Assert.Equal(2211, (await Rows("SELECT CELL_ID FROM T_STORAGE_MAIN WHERE STOCK_BARCODE = 'M1GT601'")).Single()["CELL_ID"]);
        // CellStates lines read "cell:lock:status"; the source is freed and the target filled,
        // with neither left locked.
        Assert.Equal(new[] { "1211:0:Empty", "2211:0:Full" }, await CellStates(1211, 2211));

        // An automatic infeed goes to the WCS; Execute marks it running; a manual Complete removes
        // the control order, the task and the lock, and the pallet is stored in the cell.
        await Stock("M2CT602", 12201);
        var infeed = new InfeedCommand { Warehouse = 1, Barcode = "M2CT602", Original = "device:12201" };
        Assert.Empty(await Run(infeed));
        // The end cell is captured now because the task row is gone after completion.
        var cell = (int)(await Tasks("M2CT602")).Single()["END_CELL_ID"];
        // An infeed control order is expected with CONTROL_FUNCTION 1; the avert test below
        // expects 3 for its transfer and 2 for an outfeed.
        Assert.Equal(1, (await Controls("M2CT602")).Single()["CONTROL_FUNCTION"]);
        Assert.Empty(await Run(new ExecuteCommand { Id = infeed.Id }));
        Assert.Equal("Running", (await Tasks("M2CT602")).Single()["MANAGE_STATUS"]);
        // ManualFlg 1 marks the completion as manual; Operator is passed as 1.
        Assert.Empty(await Run(new CompleteCommand { Id = infeed.Id, ManualFlg = 1, Operator = 1 }));
        Assert.Empty(await Tasks("M2CT602"));
        Assert.Empty(await Controls("M2CT602"));
        Assert.Equal(new[] { $"{cell}:0:Full" }, await CellStates(cell));
    }

    [Fact]
    public async Task AvertInDoubleDeepLaneway()
    {
        // Nothing to move: a near cell has nothing in front, and the near cell of 2122 is empty.
        await Stock("M1GT701", 2112);
        await Stock("M2CT702", 2111);
        // Avert returns its command, and a null Id means no avert task was created.
        var near = await Avert(2111);
        Assert.Null(near.Id);
        Assert.Null((await Avert(2122)).Id);
        Assert.Empty(await Tasks("M2CT702"));

        // Taking the far pallet out first moves the near one (an "@Avert" transfer sent to the
        // WCS); the outfeed waits for it and is not sent.
        var outfeed = new OutfeedCommand { Warehouse = 1, Barcode = "M1GT701", Destination = "device:12123" };
        Assert.Empty(await Run(outfeed));
        var avert = (await Tasks("M2CT702")).Single();
        Assert.Equal(("Transfer", "@Avert", 2111), ((string)avert["MANAGE_TYPE"], (string)avert["MANAGE_TAG"], (int)avert["START_CELL_ID"]));
        // The outfeed is chained behind the avert through MANAGE_PREVIOUS, which holds the avert's
        // MANAGE_ID.
        Assert.Equal(avert["MANAGE_ID"], (await Tasks("M1GT701")).Single()["MANAGE_PREVIOUS"]);
        Assert.Equal(3, (await Controls("M2CT702")).Single()["CONTROL_FUNCTION"]);
        Assert.Empty(await Controls("M1GT701"));

        // When the WCS completes the avert, the outfeed is issued again with nothing before it.
        Assert.Empty(await Run(new CompleteCommand { Id = (int)avert["MANAGE_ID"] }));
        Assert.Empty(await Tasks("M2CT702"));
        var again = (await Tasks("M1GT701")).Single();
        Assert.Null(again["MANAGE_PREVIOUS"]);
        // The reissued outfeed is a new task row with a new MANAGE_ID, not the one created above.
        Assert.NotEqual(outfeed.Id, (int)again["MANAGE_ID"]);
        Assert.Equal(2, (await Controls("M1GT701")).Single()["CONTROL_FUNCTION"]);
        // The near pallet's storage row now sits in the avert's end cell.
        Assert.Equal(avert["END_CELL_ID"], (await Rows("SELECT CELL_ID FROM T_STORAGE_MAIN WHERE STOCK_BARCODE = 'M2CT702'")).Single()["CELL_ID"]);
    }

    /// <summary>
    /// Each entry pairs a command with the property names its notifications must carry, in order.
    /// Entries that need a barcode use M2CT801, which the theory registers for cleanup.
    /// </summary>
    public static TheoryData<ICommand, string[]> InvalidCommands => new()
    {
        { new InfeedCommand(), new[] { "Warehouse", "Barcode", "Original" } },
        { new BypassCommand { Warehouse = 1, Barcode = "M2CT801", Original = 12226 }, new[] { "Destination" } },
        { new AvertCommand(), new[] { "Cell", "Behavior" } },
        { new ExecuteCommand(), new[] { "Id" } },
        { new BlockCommand { Message = "堵塞" }, new[] { "Id" } },
        { new ErrorCommand(), new[] { "Id" } },
        { new DisableCommand { Warehouse = 1, Cells = Array.Empty<string>() }, new[] { "Cells" } },
        { new EnableCommand { Cells = new[] { "01-01-01-01-1" } }, new[] { "Warehouse" } },
        { new EmergencyCommand { StationModel = "2" }, new[] { "StationCode" } },
        { new DirectOutboundCommand { Warehouse = 1, Barcode = "M2CT801" }, new[] { "Destination" } },
        { new InfeedCheckCommand { Warehouse = 1, Original = "device:12201" }, new[] { "Barcode" } },
    };

    [Theory]
    [MemberData(nameof(InvalidCommands))]
    public async Task ValidationFailuresBecomeNotifications(ICommand command, string[] properties)
    {
        _barcodes.Add("M2CT801");
        // Only the text before the first ':' is compared, so the messages themselves are not
        // checked.
        Assert.Equal(properties, (await Run(command)).Select(n => n.Split(':')[0]));
        Assert.Empty(await Tasks("M2CT801"));
    }

    [Fact]
    public async Task DisableEnableStates()
    {
        // One state per cell: true changed, false already so, null no such cell.
        var disable = await Disable("01-02-01-01-1", "nope", "01-02-02-01-1");
        // "nope" is no known cell and gets null, while the two real cells are reported changed.
        Assert.Equal(new bool?[] { true, null, true }, disable.States);
        Assert.Equal(new[] { "Disabled:检修", "Disabled:检修" }, (await Rows("SELECT CONCAT(RUN_STATUS, ':', CELL_TAG) S FROM T_WH_CELL WHERE CELL_ID IN (1211, 1221) ORDER BY CELL_ID")).Select(r => r["S"]));
        // Disabling the same cell again reports false and changes nothing.
        Assert.Equal(new bool?[] { false }, (await Disable("01-02-01-01-1")).States);

        var enable = new EnableCommand { Warehouse = 1, Cells = new[] { "01-02-01-01-1", "01-01-01-01-1", "nope" } };
        Assert.Empty(await Run(enable));
        // 01-01-01-01-1 was already enabled, so it reports false.
        Assert.Equal(new bool?[] { true, false, null }, enable.States);
        // Enabling clears CELL_TAG to NULL; COALESCE is needed because CONCAT with a NULL argument
        // yields NULL in MariaDB. Cell 1221 was not in the list and stays disabled.
        Assert.Equal(new[] { "Enabled:", "Disabled:检修" }, (await Rows("SELECT CONCAT(RUN_STATUS, ':', COALESCE(CELL_TAG, '')) S FROM T_WH_CELL WHERE CELL_ID IN (1211, 1221) ORDER BY CELL_ID")).Select(r => r["S"]));
    }

    [Fact]
    public async Task EmergencyStation()
    {
        // The unknown station code appears in the message text.
        Assert.Equal(new[] { "StationCode:应急站台(99999)不存在" }, await Run(new EmergencyCommand { StationCode = "99999", StationModel = "2" }));
        // Without a status only the model changes.
        Assert.Empty(await Run(new EmergencyCommand { StationCode = "12201", StationModel = "3" }));
        Assert.Equal("3:0", (await Rows("SELECT CONCAT(STATION_MODEL, ':', STATION_STATUS) S FROM T_WH_EMERGENCY WHERE STATION_CODE = '12201'")).Single()["S"]);
        // The property name stationStatus is lower-case as declared on the command.
        Assert.Empty(await Run(new EmergencyCommand { StationCode = "12201", StationModel = "3", stationStatus = "1" }));
        Assert.Equal("3:1", (await Rows("SELECT CONCAT(STATION_MODEL, ':', STATION_STATUS) S FROM T_WH_EMERGENCY WHERE STATION_CODE = '12201'")).Single()["S"]);
    }

    [Fact]
    public async Task AgvApplyOutRequests()
    {
        // One pallet of material RM0001 for target L6-2: an ApplyOut task to its out station.
        await Stock("M2AT901", 3211);
        var request = new PreApplyOutCommand { RequestNo = "REQT901", Code = "RM0001", Target = "L6-2", Qty = "1", Postuser = "u1" };
        Assert.Empty(await Run(request));
        // The command is filled in place with the barcode of the pallet it chose.
        Assert.Equal("M2AT901", request.Barcode);
        var task = (await Tasks("M2AT901")).Single();
        // The task targets cell 22017 and carries the request number for later lookups.
        Assert.Equal(("ApplyOut", 22017, "REQT901"), ((string)task["MANAGE_TYPE"], (int)task["END_CELL_ID"], (string)task["REQUEST_NO"]));

        // A second request with the same RequestNo is refused, as is an unknown Target.
        Assert.Equal(new[] { "RequestNo:申请编号REQT901已经下达任务" }, await Run(new PreApplyOutCommand { RequestNo = "REQT901", Code = "RM0001", Target = "L6-2", Qty = "1" }));
        Assert.Equal(new[] { "Target:目标地址NOWHERE未知，请检查" }, await Run(new PreApplyOutCommand { RequestNo = "REQT902", Code = "RM0001", Target = "NOWHERE", Qty = "1" }));

        // A request whose task runs cannot be cancelled; an unknown one is reported.
        await Run(new ExecuteCommand { Id = (int)task["MANAGE_ID"] });
        // These notifications use the lower-case property name requestNo.
        Assert.Equal(new[] { "requestNo:申请编号(REQT901)的任务已经执行，不能取消" }, await Run(new CancelAgvApplyOutCommand { RequestNo = "REQT901" }));
        Assert.Equal(new[] { "requestNo:申请编号(REQT999)的任务未找到，请核查申请编号" }, await Run(new CancelAgvApplyOutCommand { RequestNo = "REQT999" }));
        // A refused cancel leaves the one task in place.
        Assert.Single(await Tasks("M2AT901"));
    }

    private async Task<string[]> Run(ICommand command)
    {
        // A new scope per command gives it its own INotification, so the list read below holds
        // only this command's notifications.
        using var scope = Provider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ICommandBus>().Execute(command);
        // Notifications are flattened to "PropertyName:ErrorMessage" strings for direct array
        // comparison. Results such as Id or States are written onto the command object, which
        // callers read afterwards.
        return scope.ServiceProvider.GetRequiredService<INotification>().Select(n => $"{n.PropertyName}:{n.ErrorMessage}").ToArray();
    }

    private async Task<AvertCommand> Avert(int cell)
    {
        using var scope = Provider.CreateScope();
        // The cell is loaded through the Task domain's warehouse repository in one scope, then the
        // command runs in the new scope opened by Run.
        var command = new AvertCommand { Cell = await scope.ServiceProvider.GetRequiredService<Mirodor.Domain.Task.Repositories.IWarehouseRepository>().GetCellById(cell), Behavior = AvertCommand.Leaving };
        // No notifications are expected even when nothing needs moving; the caller tells the cases
        // apart by Id.
        Assert.Empty(await Run(command));
        return command;
    }

    private async Task<DisableCommand> Disable(params string[] cells)
    {
        // Warehouse 1 and a fixed tag are used; the tag is what DisableEnableStates finds in
        // CELL_TAG.
        var command = new DisableCommand { Warehouse = 1, Cells = cells, CellTag = "检修" };
        Assert.Empty(await Run(command));
        return command;
    }

    /// <summary>A pallet of material 1 (10 pieces) at a cell or station.</summary>
    private async Task Stock(string barcode, int place)
    {
        // Registered before the inserts so cleanup covers the barcode even if an insert throws.
        _barcodes.Add(barcode);
        // The main row gets spec 1 at the given place, which is a cell or station id.
        await Exec("INSERT INTO T_STORAGE_MAIN (STOCK_BARCODE, CELL_ID, STOCK_SPEC) VALUES (@b, @p, 1)", new() { ["@b"] = barcode, ["@p"] = place });
        // The list row takes STORAGE_ID from the main row just inserted for this barcode, with
        // goods 1, quantity 10 and QC state 'ok'.
        await Exec("INSERT INTO T_STORAGE_LIST (STORAGE_ID, GOODS_ID, QTY, GOODS_QC_STATE) SELECT STORAGE_ID, 1, 10, 'ok' FROM T_STORAGE_MAIN WHERE STOCK_BARCODE = @b", new() { ["@b"] = barcode });
        // Only rows of CELL_TYPE 'Cell' are marked Full; any other place is left unchanged.
        await Exec("UPDATE T_WH_CELL SET CELL_STATUS = 'Full' WHERE CELL_ID = @p AND CELL_TYPE = 'Cell'", new() { ["@p"] = place });
    }

    /// <summary>
    /// Ordered by MANAGE_ID, so an earlier task comes first when a barcode has several.
    /// </summary>
    private static Task<List<Dictionary<string, object>>> Tasks(string barcode) =>
        Rows("SELECT * FROM T_MANAGE_MAIN WHERE STOCK_BARCODE = @b ORDER BY MANAGE_ID", new() { ["@b"] = barcode });

    private static Task<List<Dictionary<string, object>>> Controls(string barcode) =>
        Rows("SELECT * FROM T_IO_CONTROL WHERE STOCK_BARCODE = @b", new() { ["@b"] = barcode });

    /// <summary>
    /// Ids are interpolated into the SQL, which only works because they are ints. Results are
    /// ordered by CELL_ID, so callers list the expected strings in ascending id order.
    /// </summary>
    private static async Task<string[]> CellStates(params int[] cells) =>
        (await Rows($"SELECT CONCAT(CELL_ID, ':', LOCK_STATUS, ':', CELL_STATUS) S FROM T_WH_CELL WHERE CELL_ID IN ({string.Join(",", cells)}) ORDER BY CELL_ID")).Select(r => (string)r["S"]).ToArray();

    private static Dictionary<string, object> Args(Dictionary<string, object> row) => row.ToDictionary(kv => "@" + kv.Key, kv => kv.Value);

    /// <summary>
    /// Each call opens its own connection, so it sees only what the commands have already
    /// committed. DBNull becomes null so Assert.Null works, and other values keep their provider
    /// types, hence the casts such as (int) in the tests.
    /// </summary>
    private static async Task<List<Dictionary<string, object>>> Rows(string sql, Dictionary<string, object> parameters = null)
    {
        await using var connection = new MySqlConnection(TestDatabase.ConnectionString);
        await connection.OpenAsync();
        await using var command = new MySqlCommand(sql, connection);
        // A null dictionary means no parameters.
        foreach (var p in parameters ?? new()) command.Parameters.AddWithValue(p.Key, p.Value);
        await using var reader = await command.ExecuteReaderAsync();
        var rows = new List<Dictionary<string, object>>();
        while (await reader.ReadAsync())
            rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i)));
        return rows;
    }

    private static async Task Exec(string sql, Dictionary<string, object> parameters = null)
    {
        await using var connection = new MySqlConnection(TestDatabase.ConnectionString);
        await connection.OpenAsync();
        await using var command = new MySqlCommand(sql, connection);
        // Null values from a snapshot are passed as DBNull, so columns that were NULL are written
        // back as NULL.
        foreach (var p in parameters ?? new()) command.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
        await command.ExecuteNonQueryAsync();
    }
}
