/*
 * Drives the Wcs domain, with the Task domain behind it, end to end against the shared MariaDB
 * database. Each test seeds rows as the WCS would write them, runs the scan-then-grain loop in
 * AccessInputs or AccessOutputs, and reads the request, task and control rows back. xUnit creates
 * a new instance for each test, so every test gets its own service provider, run prefix and
 * station id. Each command runs in a scope created from that provider, so scoped services such as
 * the command bus and the notification list start empty for every call. DisposeAsync then deletes
 * by the prefix and the station id.
 */
using AutoMapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Mirodor.Domain;
using Mirodor.Domain.Wcs.Commands;
using Mirodor.Infrastructure.Configuration.IExtensions;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Mirodor.Infrastructure.Soap.IExtensions;

namespace Mirodor.Tests;

/// <summary>
/// The Wcs domain with the Task domain behind it, against MariaDB. The WCS is played by rows: a
/// request in T_IO_REQUEST, a state written into T_IO_CONTROL. AccessInputs and AccessOutputs below
/// do what WcsService does with the commands, each grain call in a scope of its own. Every barcode
/// carries the run's prefix (pallet type M2C) and is removed afterwards.
/// </summary>
public sealed class WcsTests : IAsyncLifetime
{
    /// <summary>
    /// "M2C" plus seven hex characters of a fresh GUID, ten characters in all. Every barcode a test
    /// writes starts with it, which is how AccessInputs, AccessOutputs and DisposeAsync pick out
    /// this test's rows.
    /// </summary>
    private readonly string _run = "M2C" + Guid.NewGuid().ToString("N")[..7].ToUpperInvariant();
    private ServiceProvider _provider;
    /// <summary>
    /// Stays 0 unless EmptiedStation_AsksForAnEmptyPallet inserts a station; DisposeAsync deletes
    /// by this id.
    /// </summary>
    private int _station;

    /// <summary>
    /// A new DefaultDb on every access, used outside any scope and separate from the scoped
    /// IDefaultDb the domain services receive.
    /// </summary>
    private IDefaultDb Database => new DefaultDb(TestDatabase.ConnectionString);

    public Task InitializeAsync()
    {
        // Built with no host: only logging, the in-memory configuration and the registrations
        // below.
        var services = new ServiceCollection();
        services.AddLogging();
        // No outside system answers here; the flows below do not need one.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Outside:HiWms"] = "http://127.0.0.1:9/hiwms",
            ["Outside:Agv"] = "http://127.0.0.1:9/agv",
            ["Outside:Led"] = "http://127.0.0.1:9/led",
        }).Build());
        // Scoped, so each CreateScope below resolves its own DefaultDb.
        services.AddScoped<IDefaultDb>(_ => new DefaultDb(TestDatabase.ConnectionString));
        services.AddConfiguration();
        services.AddSoap();
        // The domain DependencyInjection constructors are called only to add their services to the
        // collection. Task is added alongside Wcs because the Wcs flows create and update
        // T_MANAGE_MAIN rows.
        new Mirodor.Domain.Task.DependencyInjection(services);
        new Mirodor.Domain.Stock.DependencyInjection(services);
        new Mirodor.Domain.Material.DependencyInjection(services);
        new Mirodor.Domain.Wcs.DependencyInjection(services);
        _provider = services.BuildServiceProvider();
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        // @like matches every value that begins with this run's prefix. @station is the inserted
        // station's id, or 0.
        var like = new Dictionary<string, object> { ["@like"] = _run + "%", ["@station"] = _station };
        // Order matters. Cells are unlocked and emptied through subqueries on T_MANAGE_MAIN and
        // T_STORAGE_MAIN, and list rows through subqueries on their main rows. Those rows must
        // still exist when each subquery runs, so they are deleted afterwards.
        foreach (var sql in new[]
        {
            "UPDATE T_WH_CELL SET LOCK_STATUS = '0' WHERE CELL_ID IN (SELECT START_CELL_ID FROM T_MANAGE_MAIN WHERE STOCK_BARCODE LIKE @like UNION SELECT END_CELL_ID FROM T_MANAGE_MAIN WHERE STOCK_BARCODE LIKE @like)",
            "DELETE FROM T_MANAGE_MAIN WHERE STOCK_BARCODE LIKE @like",
            "UPDATE T_WH_CELL SET CELL_STATUS = 'Empty' WHERE CELL_ID IN (SELECT CELL_ID FROM T_STORAGE_MAIN WHERE STOCK_BARCODE LIKE @like)",
            "DELETE FROM T_STORAGE_LIST WHERE STORAGE_ID IN (SELECT STORAGE_ID FROM T_STORAGE_MAIN WHERE STOCK_BARCODE LIKE @like)",
            "DELETE FROM T_STORAGE_MAIN WHERE STOCK_BARCODE LIKE @like",
            "DELETE FROM T_RECORD_LIST WHERE RECORD_ID IN (SELECT RECORD_ID FROM T_RECORD_MAIN WHERE STOCK_BARCODE LIKE @like)",
            "DELETE FROM T_RECORD_MAIN WHERE STOCK_BARCODE LIKE @like",
            "DELETE FROM T_IO_REQUEST WHERE STOCK_BARCODE LIKE @like",
            "DELETE FROM T_IO_CONTROL WHERE STOCK_BARCODE LIKE @like",
            "DELETE FROM T_IO_STATION WHERE STATION_ID = @station",
            "DELETE FROM T_INTERFACE_RECORD WHERE BARCODE LIKE @like OR PARAM_IN LIKE CONCAT('%', @like)",
        }) await Database.Execute(sql, like);
        // Disposed only after the SQL, which runs through its own DefaultDb rather than through
        // the provider.
        await _provider.DisposeAsync();
    }

    /// <summary>A pallet in stock: one line of the goods.</summary>
    private async Task Stock(string barcode, int cell, int goods)
    {
        // The value Insert returns is cast to int and used as the new STORAGE_ID, which the single
        // list row (quantity 1) references.
        var storage = (int)await Database.Insert(new T_STORAGE_MAIN { STOCK_BARCODE = barcode, CELL_ID = cell, STORAGE_FULL = false });
        await Database.Insert(new T_STORAGE_LIST { STORAGE_ID = storage, GOODS_ID = goods, QTY = 1, INBOUND_TIME = DateTime.Now, STORAGE_LIST_FLAG = true });
    }

    /// <summary>A Transfer task of a pallet in stock, waiting for the WCS, as the Task domain stores it.</summary>
    private async Task<int> CreateTask(string barcode)
    {
        // The pallet sits at 1211, the task's start cell; the task moves it to 1221.
        await Stock(barcode, 1211, 1);
        return (int)await Database.Insert(new T_MANAGE_MAIN
        {
            MANAGE_TYPE = "Transfer", MANAGE_STATUS = "Waiting", WAREHOUSE_ID = 1, STOCK_BARCODE = barcode, START_CELL_ID = 1211, END_CELL_ID = 1221,
            TRANSIT_PLACE = 0, MANAGE_PRIORITY = 0, MANAGE_OPERATOR = -1, MANAGE_MANUAL = false, BEGIN_TIME = DateTime.Now,
        });
    }

    /// <summary>The WCS writes a request.</summary>
    private async Task<int> Request(int function, string device, string barcode, int task = 0, string parameters = null, string remark = null) =>
        (int)await Database.Insert(new T_IO_REQUEST
        {
            REQUEST_FUNCTION = function, REQUEST_WAREHOUSE = device[..1], DEVICE_CODE = device, STOCK_BARCODE = barcode, MANAGE_ID = task,
            REQUEST_PARAMETERS = parameters, REQUEST_REMARK = remark, REQUEST_TIME = DateTime.Now,
        });

    private Task<T_IO_REQUEST> Logged(int id) => Database.From<T_IO_REQUEST>().Where(r => r.REQUEST_ID == id).Single();

    /// <summary>
    /// Single evidently yields null when no row matches: the tests that expect no task or no order
    /// compare its result with null.
    /// </summary>
    private Task<T_MANAGE_MAIN> StoredTask(string barcode) => Database.From<T_MANAGE_MAIN>().Where(m => m.STOCK_BARCODE == barcode).Single();

    /// <summary>Runs a command as a grain call: in a scope of its own; returns the first notification.</summary>
    private async Task<NotificationEvent> Grain(ICommand command)
    {
        // A fresh scope gives the command its own INotification, so the notification read back
        // belongs to this command alone.
        using var scope = _provider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ICommandBus>().Execute(command);
        // Null means the command raised no notification, which callers treat as success.
        return scope.ServiceProvider.GetRequiredService<INotification>().FirstOrDefault();
    }

    /// <summary>WcsService.AccessInputs for this run's requests.</summary>
    private async Task AccessInputs()
    {
        using var scope = _provider.CreateScope();
        var bus = scope.ServiceProvider.GetRequiredService<ICommandBus>();
        var mapper = scope.ServiceProvider.GetRequiredService<IMapper>();
        var scan = new ScanInputsCommand();
        await bus.Execute(scan);
        // ScanInputs returns the pending requests of any run; only this run's barcodes are
        // handled.
        foreach (var item in scan.Inputs.Where(i => i.Barcode?.StartsWith(_run) == true))
        {
            // A remark that is neither empty nor "0" becomes the parameters "errorMessage:" plus
            // the remark. In the scan-mismatch cases that is the expected barcode.
            if (!string.IsNullOrEmpty(item.Remark) && item.Remark != "0") item.Parameters = "errorMessage:" + item.Remark;
            var accept = mapper.Map<AcceptInputCommand>(item);
            // On refusal, the accept command may set Fallback, another command to try next.
            var failure = await Grain(accept);
            var fallback = accept.Fallback;
            var log = mapper.Map<LogInputCommand>(item);
            // On success, Para02 is read from the Fallback the accept command set, its only source
            // in this loop. On failure it stays null and the notification's message is logged
            // instead.
            log.Para02 = failure == null ? fallback?.Para02 : null;
            log.ErrorMessage = failure?.ErrorMessage;
            // Logged before any retry, so the request row records the first attempt only.
            await bus.Execute(log);
            // Each fallback runs in turn. The loop stops at the first success, or when a failed
            // command sets no further Fallback, as for function 99.
            while (failure != null && fallback != null)
            {
                var retry = fallback;
                failure = await Grain(retry);
                fallback = retry.Fallback;
            }
        }
    }

    /// <summary>WcsService.AccessOutputs for this run's control orders.</summary>
    private async Task AccessOutputs()
    {
        using var scope = _provider.CreateScope();
        var scan = new ScanOutputsCommand();
        await scope.ServiceProvider.GetRequiredService<ICommandBus>().Execute(scan);
        // Only this run's control rows are synced.
        foreach (var item in scan.UnsyncedOutputs.Where(o => o.Barcode?.StartsWith(_run) == true))
        {
            // The mapper comes from the outer scope, while the sync itself runs in a scope of its
            // own.
            var result = await Grain(scope.ServiceProvider.GetRequiredService<IMapper>().Map<SyncOutputCommand>(item));
            if (result != null)
            {
                // A TaskState notification whose value is AgvFail or WmsResultFail passes that
                // value on as the task state. Any other notification sets Fail with the
                // notification's message, as in the control-order test.
                var failed = result.PropertyName == "TaskState" && (Equals(result.AttemptedValue, "AgvFail") || Equals(result.AttemptedValue, "WmsResultFail"));
                await Grain(new Mirodor.Domain.Task.Commands.SetTaskStateCommand { Id = item.Task, State = failed ? result.AttemptedValue.ToString() : "Fail", Message = result.ErrorMessage, Type = "TaskWcs" });
            }
        }
    }

    /// <summary>
    /// Each function gets a barcode and a waiting task at device 12201. state is the task status
    /// expected afterwards, null where no task row is left for the barcode. scannedOther sends a
    /// different barcode, no task id, and the expected barcode as the remark.
    /// </summary>
    [Theory]
    [InlineData(3, null, false, "Running")]
    [InlineData(5, null, false, "Running")]
    [InlineData(6, null, false, null)]
    [InlineData(7, null, false, null)]
    [InlineData(8, "堵塞", false, "Blocked")]
    [InlineData(9, null, true, "Fail")]
    [InlineData(10, null, true, "ScanError")]
    [InlineData(11, "AgvFail", false, "AgvFail")]
    [InlineData(12, "UploadError", false, "UploadError")]
    [InlineData(16, null, false, null)]
    public async Task Request_ReachesTheTaskServiceOfItsFunction(int function, string parameters, bool scannedOther, string state)
    {
        // The barcode ends in the function number, e.g. the prefix followed by "9".
        var barcode = _run + function;
        var task = await CreateTask(barcode);
        // A scan mismatch: the WCS read another barcode and names the expected one in the remark.
        var id = scannedOther
            ? await Request(function, "12201", _run + "S" + function, 0, null, barcode)
            : await Request(function, "12201", barcode, task, parameters);

        await AccessInputs();

        var logged = await Logged(id);
        // Status 1 with no error text is expected for every function, the scan mismatches
        // included.
        Assert.Equal((1, null), (logged.REQUEST_STATUS, logged.ERROR_TEXT));
        Assert.Equal(state, (await StoredTask(barcode))?.MANAGE_STATUS);
    }

    /// <summary>
    /// control is the expected CONTROL_FUNCTION of the order made for the new task, or null when no
    /// order is made.
    /// </summary>
    [Theory]
    [InlineData(1, "12201", false, "Infeed", 1)]
    [InlineData(4, "12226", false, "Infeed", 1)]
    [InlineData(2, "12123", true, "PalletOut", 2)]
    [InlineData(14, "12226", false, "Bypass", null)]
    public async Task Request_CreatesItsTask_AndItsControlOrder(int function, string device, bool emptyPalletInStock, string type, int? control)
    {
        // An outfeed request takes whichever empty pallet is in stock.
        var barcode = _run + function;
        if (emptyPalletInStock) await Stock(barcode, 1111, 5);
        // The outfeed request carries an "R" barcode that matches no stock. The task and the order
        // are looked up by the stocked pallet's barcode, so finding them shows the request picked
        // that pallet.
        var id = await Request(function, device, emptyPalletInStock ? _run + "R" : barcode);

        await AccessInputs();

        var logged = await Logged(id);
        Assert.Equal((1, null), (logged.REQUEST_STATUS, logged.ERROR_TEXT));
        var task = await StoredTask(barcode);
        Assert.Equal(type, task.MANAGE_TYPE);
        var order = await Database.From<T_IO_CONTROL>().Where(c => c.STOCK_BARCODE == barcode).Single();
        Assert.Equal(control, order?.CONTROL_FUNCTION);
        // A new order points at its task and starts with status and previous status both 0.
        if (order != null) Assert.Equal((task.MANAGE_ID, 0, 0), (order.MANAGE_ID.Value, order.CONTROL_STATUS.Value, order.PRE_STATUS.Value));
    }

    [Fact]
    public async Task Request_IsAnsweredThroughPara02()
    {
        var barcode = _run + "A";
        await CreateTask(barcode);
        // Function 17 for a barcode with a waiting task is expected to answer "1" through Para02.
        var has = await Request(17, "12201", barcode);
        // Function 15 with parameters "{}" creates a Report task for a barcode that has none, and
        // answers with that task's id.
        var report = await Request(15, "12201", _run + "P", 0, "{}");

        await AccessInputs();

        Assert.Equal("1", (await Logged(has)).REQUEST_PARA02);
        var scan = await StoredTask(_run + "P");
        // The Report task starts at the requesting device, 12201.
        Assert.Equal(("Report", 12201), (scan.MANAGE_TYPE, scan.START_CELL_ID.Value));
        Assert.Equal(scan.MANAGE_ID.ToString(), (await Logged(report)).REQUEST_PARA02);
    }

    [Fact]
    public async Task RefusedRequest_IsLoggedWithItsError_AndRetriedAsItsFallback()
    {
        // A loaded pallet asks for the empty-pallet bypass: refused, then retried as the
        // non-pallet bypass. An unknown function has nothing to retry as.
        var barcode = _run + "L";
        // The pallet is stocked at 12226, the device the bypass request comes from.
        await Stock(barcode, 12226, 1);
        var bypass = await Request(13, "12226", barcode);
        var unknown = await Request(99, "12226", _run + "U");

        await AccessInputs();

        var logged = await Logged(bypass);
        // Status 2 records the refusal, yet a Bypass task exists: the retry created it after the
        // request was logged.
        Assert.Equal(2, logged.REQUEST_STATUS);
        Assert.Contains("已经有库存", logged.ERROR_TEXT);
        Assert.Equal("Bypass", (await StoredTask(barcode)).MANAGE_TYPE);
        logged = await Logged(unknown);
        // The error text ends with the function number.
        Assert.Equal((2, "未知的申请类型99"), (logged.REQUEST_STATUS, logged.ERROR_TEXT));
    }

    [Fact]
    public async Task ControlOrder_FollowsTheTask_AndAFailureBecomesTheTaskState()
    {
        var barcode = _run + "O";
        var task = await CreateTask(barcode);
        using (var scope = _provider.CreateScope())
        {
            // As WcsProxy calls it.
            await scope.ServiceProvider.GetRequiredService<IDomain>()["Wcs"].Item2["SendOutput"].Invoke(task, "1", 3, 0, barcode, "010201011", "010202011", "1", DateTime.Now, -1);
        }
        // Changing the task's priority is expected to leave the order at direction Move and
        // priority 10.
        await Grain(new Mirodor.Domain.Task.Commands.SetPriorityCommand { Id = task });
        // Re-reads the row on every call, so each assertion sees the latest state.
        Task<T_IO_CONTROL> Order() => Database.From<T_IO_CONTROL>().Where(c => c.MANAGE_ID == task).Single();
        Assert.Equal(("Move", 10), ((await Order()).CONTROL_DIRECTION, (await Order()).CONTROL_PRIORITY.Value));

        // The WCS starts the order, then fails it.
        await Database.From<T_IO_CONTROL>().Where(c => c.MANAGE_ID == task).Update(c => new T_IO_CONTROL { CONTROL_STATUS = 10 });
        // Syncing status 10 sets the task to Running and brings PRE_STATUS up to 10.
        await AccessOutputs();
        Assert.Equal(("Running", 10), ((await StoredTask(barcode)).MANAGE_STATUS, (await Order()).PRE_STATUS.Value));
        // The remark written here is expected to reappear as the task's MANAGE_REMARK.
        await Database.From<T_IO_CONTROL>().Where(c => c.MANAGE_ID == task).Update(c => new T_IO_CONTROL { CONTROL_STATUS = 1009, CONTROL_REMARK = "货叉故障" });
        await AccessOutputs();
        var stored = await StoredTask(barcode);
        Assert.Equal(("Fail", "货叉故障"), (stored.MANAGE_STATUS, stored.MANAGE_REMARK));
        // SetTaskState told the WCS through SetOutputStatus: nothing is left to sync.
        var order = await Order();
        // Status and previous status are equal and END_TIME is set, so a further AccessOutputs
        // would find nothing to sync for this order.
        Assert.Equal((1009, 1009), (order.CONTROL_STATUS.Value, order.PRE_STATUS.Value));
        Assert.NotNull(order.END_TIME);

        // A manual cancel removes the control row, so Order then returns null.
        await Grain(new Mirodor.Domain.Task.Commands.CancelCommand { Id = task, ManualFlg = 1 });
        Assert.Null(await Order());
    }

    [Fact]
    public async Task EmptiedStation_AsksForAnEmptyPallet()
    {
        var barcode = _run + "E";
        await Stock(barcode, 1111, 5);
        // A station at device 12123 that is not full; its id is kept for DisposeAsync.
        _station = (int)await Database.Insert(new T_IO_STATION { STATION_WAREHOUSE = "1", DEVICE_CODE = "12123", STATION_ISFULL = false, UPDATE_TIME = DateTime.Now });

        using (var scope = _provider.CreateScope())
        {
            var scan = new ScanStationCommand();
            await scope.ServiceProvider.GetRequiredService<ICommandBus>().Execute(scan);
            // The scan must list this station as unsynced, and syncing it must raise no
            // notification.
            Assert.Null(await Grain(scope.ServiceProvider.GetRequiredService<IMapper>().Map<SyncStationCommand>(scan.UnsyncedStationModels.Single(s => s.Id == _station))));
        }

        // SYNC_ISFULL ends up false, matching the STATION_ISFULL the row was inserted with.
        Assert.False((await Database.From<T_IO_STATION>().Where(s => s.STATION_ID == _station).Single()).SYNC_ISFULL);
        var task = await StoredTask(barcode);
        // The empty pallet stocked at 1111 is sent to the station's device, 12123.
        Assert.Equal(("PalletOut", 12123), (task.MANAGE_TYPE, task.END_CELL_ID.Value));
    }
}
