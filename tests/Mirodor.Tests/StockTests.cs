/*
 * Exercises the Stock domain end to end for each test: xUnit makes a new instance per test, so
 * each test gets its own stub process on a free port, its own container and one material named
 * after the run prefix. Commands go through ICommandBus in their own scope. The notifications
 * collected in that scope are the result, and an empty list means success. Shared services are
 * looked up by name through IDomain, as another domain would call them. Outcomes are checked in
 * the tables and in what the stub logged at /received. DisposeAsync removes every row that carries
 * the prefix, then stops the stub.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Mirodor.Domain;
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Stock.Models;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Mirodor.Infrastructure.Soap.IExtensions;
using Mirodor.Infrastructure.Soap.LED;

namespace Mirodor.Tests;

/// <summary>
/// The Stock domain (commands, shared services by name, the HiWMS / AGV / LED clients) against
/// MariaDB and the outside-system stand-in (stubs/Mirodor.Stubs), started here on a free port.
/// Every barcode and the one material of a run carry the run's prefix, and are removed afterwards.
/// </summary>
public sealed class StockTests : IAsyncLifetime
{
    /// <summary>
    /// "ST" plus six upper-case hex digits, such as "ST3F9A0C". Barcodes, request numbers and
    /// serials all start with it, so the LIKE in DisposeAsync finds them.
    /// </summary>
    private readonly string _run = "ST" + Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();
    private readonly HttpClient _http = new();
    private Process _stub;
    private string _stubAddress;
    private ServiceProvider _provider;
    private int _material;

    /// <summary>
    /// A new DefaultDb per access, used for direct reads and cleanup outside the container.
    /// </summary>
    private IDefaultDb Database => new DefaultDb(TestDatabase.ConnectionString);

    public async Task InitializeAsync()
    {
        var port = FreePort();
        _stubAddress = $"http://127.0.0.1:{port}";
        _stub = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Mirodor.Stubs.dll")}\" --port {port}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        // The stub is polled until it answers. The filter lets 100 failures through with 100 ms
        // pauses. The 101st exception escapes, so a stub that never starts fails InitializeAsync
        // after roughly ten seconds.
        for (var i = 0; ; i++)
        {
            try { await _http.GetStringAsync($"{_stubAddress}/received"); break; }
            catch (HttpRequestException) when (i < 100) { await Task.Delay(100); }
        }
        // The provider can only be built once the stub address is known, because the outside
        // system settings point at it.
        _provider = Build($"{_stubAddress}/hiwms");
        _material = (int)await Database.Insert(new T_GOODS_MAIN { CLASS_ID = 2, TYPE_ID = "RAW", GOODS_CODE = _run, GOODS_NAME = _run, GOODS_FLAG = true });
    }

    public async Task DisposeAsync()
    {
        // @like is the prefix pattern, such as "ST3F9A0C%".
        var like = new Dictionary<string, object> { ["@like"] = _run + "%", ["@material"] = _material };
        // Order matters. Each list delete finds its rows through a subquery on the main table's
        // barcode, so mains deleted first would strand their lines. Interface records match on
        // barcode or on a PARAM_IN that contains the prefix anywhere. The material goes last.
        foreach (var sql in new[]
        {
            "DELETE FROM T_STORAGE_LIST WHERE STORAGE_ID IN (SELECT STORAGE_ID FROM T_STORAGE_MAIN WHERE STOCK_BARCODE LIKE @like)",
            "DELETE FROM T_STORAGE_MAIN WHERE STOCK_BARCODE LIKE @like",
            "DELETE FROM T_RECORD_LIST WHERE RECORD_ID IN (SELECT RECORD_ID FROM T_RECORD_MAIN WHERE STOCK_BARCODE LIKE @like)",
            "DELETE FROM T_RECORD_MAIN WHERE STOCK_BARCODE LIKE @like",
            "DELETE FROM T_INTERFACE_RECORD WHERE BARCODE LIKE @like OR PARAM_IN LIKE CONCAT('%', @like)",
            "DELETE FROM T_ERROR_FEEDBACK WHERE BARCODE LIKE @like",
            "DELETE FROM T_GOODS_MAIN WHERE GOODS_ID = @material",
        }) await Database.Execute(sql, like);
        // The provider is disposed before the stub is killed, and the kill is awaited so the port
        // is free after the test.
        await _provider.DisposeAsync();
        _stub.Kill();
        await _stub.WaitForExitAsync();
    }

    /// <summary>
    /// Binding to port 0 lets the system pick a free port. The listener is stopped at once, so the
    /// port is only known to be free at that moment.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Only the HiWMS address is a parameter, so a test can build a second provider whose HiWMS
    /// calls go to a port nothing listens on. AGV and LED always go to the stub.
    /// </summary>
    private ServiceProvider Build(string hiWms)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Outside:HiWms"] = hiWms,
            ["Outside:Agv"] = $"{_stubAddress}/agv",
            ["Outside:Led"] = $"{_stubAddress}/led",
        }).Build());
        services.AddScoped<IDefaultDb>(_ => new DefaultDb(TestDatabase.ConnectionString));
        services.AddSoap();
        new Mirodor.Domain.Stock.DependencyInjection(services);
        return services.BuildServiceProvider();
    }

    /// <summary>Executes a command in a scope of its own; returns its notifications.</summary>
    private async Task<List<NotificationEvent>> Execute(ICommand command)
    {
        // Notifications are scoped, so they must be read from the same scope the command ran in
        // and before it is disposed.
        using var scope = _provider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ICommandBus>().Execute(command);
        return scope.ServiceProvider.GetRequiredService<INotification>().ToList();
    }

    /// <summary>Calls a Stock shared service by name, as the Task domain's StockProxy does.</summary>
    private async Task<(T Result, List<NotificationEvent> Notifications)> Call<T>(string service, params object[] args) => await Call<T>(_provider, service, args);

    /// <summary>
    /// The arguments are passed positionally to the named service and must match its parameters in
    /// order and type. The notifications it raised are returned alongside the result.
    /// </summary>
    private async Task<(T Result, List<NotificationEvent> Notifications)> Call<T>(ServiceProvider provider, string service, params object[] args)
    {
        using var scope = provider.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<IDomain>()["Stock"].Item2[service].Invoke<T>(args);
        return (result, scope.ServiceProvider.GetRequiredService<INotification>().ToList());
    }

    /// <summary>
    /// The stub returns a JSON array of the requests it received for one system. Each entry has a
    /// "body" that holds the request text.
    /// </summary>
    private async Task<JsonArray> Received(string system) =>
        (JsonArray)JsonNode.Parse(await _http.GetStringAsync($"{_stubAddress}/received?system={system}"));

    /// <summary>
    /// A line of the run's material with the given quantity and optional batch.
    /// </summary>
    private StockLine Line(decimal quantity, string batch = null) => new() { Material = _material, Quantity = quantity, Batch = batch };

    [Fact]
    public async Task UnknownBarcode_IsRefusedOrGivesNothing()
    {
        // This barcode is never stored, so every stock lookup on it fails.
        var barcode = _run + "X";
        foreach (ICommand command in new ICommand[]
        {
            new OutboundCommand { Barcode = barcode },
            new UpdateCommand { Barcode = barcode, Lines = new[] { Line(1) } },
            new InventoryCommand { Barcode = barcode, Lines = new[] { Line(1) } },
        })
        {
            // Each command raises exactly one notification, on Barcode.
            var failure = Assert.Single(await Execute(command));
            Assert.Equal("Barcode", failure.PropertyName);
            Assert.Contains("库存不存在", failure.ErrorMessage);
        }
        // Relocate of an unknown pallet raises one notification rather than throwing.
        Assert.Single((await Call<object>("Relocate", "Transfer", barcode, null, 1111, 1112, 1, null, (DateTime.Now, DateTime.Now))).Notifications);

        Assert.Null((await Call<int?>("GetCell", barcode)).Result);
        Assert.Null((await Call<int?>("GetSpec", barcode)).Result);
        Assert.Null((await Call<int?>("GetStorageMaterial", barcode)).Result);
        Assert.Null((await Call<string>("GetBarcode", 9999)).Result);
        // With a null cell the line count is 0.
        Assert.Equal(0, (await Call<int>("GetStorageLinesNum", (int?)null)).Result);
        // AutoOut of a pallet without stock moves and records nothing.
        Assert.Empty((await Call<object>("AutoOut", "ApplyOut", barcode, 1111, 12123, 1, null, DateTime.Now)).Notifications);
        Assert.Empty(await Database.From<T_RECORD_MAIN>().Where(r => r.STOCK_BARCODE == barcode).Select());
    }

    [Fact]
    public async Task EmptyLines_AreRefused_AndNoStockIsMade()
    {
        var barcode = _run + "E";
        foreach (ICommand command in new ICommand[]
        {
            new InboundCommand { Barcode = barcode, Lines = Array.Empty<StockLine>() },
            new ScanInboundCommand { Barcode = barcode },
            new PalletInCommand { Barcode = barcode, Lines = Array.Empty<StockLine>() },
            new CombineCommand { Barcode = barcode },
            new UpdateCommand { Barcode = barcode },
            new InventoryCommand { Barcode = barcode },
        })
        {
            // Each of the six commands raises exactly one notification, on Lines, whether the
            // lines are an empty array or absent.
            Assert.Equal("Lines", Assert.Single(await Execute(command)).PropertyName);
        }
        // A refused command writes no storage row.
        Assert.Null(await Database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == barcode).Single());
    }

    [Fact]
    public async Task Inbound_Combine_Outbound_MoveTheStock_AndRecordEachMovement()
    {
        var barcode = _run + "A";
        // Pallet A enters cell 1221 with lines B1 = 10 and B2 = 4.
        Assert.Empty(await Execute(new InboundCommand { Barcode = barcode, Destination = 1221, Lines = new[] { Line(10, "B1"), Line(4, "B2") } }));
        Assert.Equal(1221, (await Call<int?>("GetCell", barcode)).Result);
        Assert.Equal(barcode, (await Call<string>("GetBarcode", 1221)).Result);
        Assert.Equal(_material, (await Call<int?>("GetStorageMaterial", barcode)).Result);
        // A placed pallet is not taken in twice; lines are added by Combine.
        Assert.Contains("已有库存", Assert.Single(await Execute(new InboundCommand { Barcode = barcode, Lines = new[] { Line(1) } })).ErrorMessage);
        Assert.Empty(await Execute(new CombineCommand { Barcode = barcode, Lines = new[] { Line(2, "B3") } }));
        // B1, B2 and the combined B3 make three lines at cell 1221.
        Assert.Equal(3, (await Call<int>("GetStorageLinesNum", (int?)1221)).Result);

        // Outbound by lines: more than in stock is refused and changes nothing; a line taken to 0 goes.
        Assert.Contains("大于库存数量", Assert.Single(await Execute(new OutboundCommand { Barcode = barcode, Lines = new[] { Line(3, "B1"), Line(5, "B2") } })).ErrorMessage);
        // 3 of B1 leaves 7. All 4 of B2 takes that line to 0, so it is deleted, leaving B1 = 7 and
        // B3 = 2.
        Assert.Empty(await Execute(new OutboundCommand { Barcode = barcode, Lines = new[] { Line(3, "B1"), Line(4, "B2") } }));
        var left = await Database.From<V_STORAGE_LIST>().Where(l => l.STOCK_BARCODE == barcode).OrderBy(l => l.STORAGE_LIST_ID).Select();
        Assert.Equal(new[] { ("B1", 7m), ("B3", 2m) }, left.Select(l => (l.GOODS_BATCH_NO, l.QTY)));

        // The move of a completed task (AutoOut) takes the pallet to the station; a whole outbound ends the stock.
        Assert.Empty((await Call<object>("AutoOut", "ApplyOut", barcode, 1221, 12123, 1, "{\"slTarget\":\"L6-2\"}", DateTime.Now)).Notifications);
        // AutoOut moved the pallet from 1221 to station 12123, and recorded its two lines as
        // ApplyOut.
        Assert.Equal(12123, (await Call<int?>("GetCell", barcode)).Result);
        // An Outbound without lines takes the whole pallet: both lines are recorded, and the stock
        // and its cell are gone.
        Assert.Empty(await Execute(new OutboundCommand { Barcode = barcode }));
        Assert.Null((await Call<int?>("GetCell", barcode)).Result);

        var records = await Database.From<V_RECORD_LIST>().Where(r => r.STOCK_BARCODE == barcode).OrderBy(r => r.RECORD_LIST_ID).Select();
        // Nine record lines in order: Inbound 10 and 4, Combine 2, Outbound 3 and 4, ApplyOut 7
        // and 2, then the final whole Outbound 7 and 2.
        Assert.Equal(new[] { "Inbound", "Inbound", "Combine", "Outbound", "Outbound", "ApplyOut", "ApplyOut", "Outbound", "Outbound" }, records.Select(r => r.RECORD_TYPE));
        Assert.Equal(new[] { 10m, 4m, 2m, 3m, 4m, 7m, 2m, 7m, 2m }, records.Select(r => r.QTY));
        // SlTarget comes from the "slTarget" in the tag JSON passed to AutoOut.
        Assert.Equal("L6-2", records.First(r => r.RECORD_TYPE == "ApplyOut").SlTarget);

        // Scan inbound hands back the request id it keeps on the stock.
        var scan = new ScanInboundCommand { Barcode = barcode, Destination = 1221, Lines = new[] { Line(1) } };
        Assert.Empty(await Execute(scan));
        Assert.StartsWith("IN", scan.Tag);
        Assert.Equal(scan.Tag, (await Database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == barcode).Single()).REQUEST_NO);
    }

    [Fact]
    public async Task ApplyIn_RegistersThePalletAtItsSource_AndRefusesWhatCannotComeIn()
    {
        var barcode = _run + "P";
        var batch = new Batch { serialno = _run + "S1", materialCode = _run, quantity = "5", qualityState = "ok", productDate = "2024-03-01" };
        // An AGV-style pre-scan with a request number, source area "300000", a tag and one batch,
        // whose serial becomes the line's batch number.
        var agv = new PreScanInboundCommand { RequestNo = _run + "R", Barcode = barcode, Source = "300000", Operator = -4, Tag = "{\"command\":\"bypass\",\"destination\":270002}", Batchs = new[] { batch } };
        Assert.Empty(await Execute(agv));
        // The command's Source now holds the request number.
        Assert.Equal(_run + "R", agv.Source);
        var storage = await Database.From<T_STORAGE_MAIN>().Where(s => s.STOCK_BARCODE == barcode).Single();
        // The pallet is registered by area only: APPLYIN_AREA 300000, no cell yet, and the tag
        // stored as given.
        Assert.Equal((300000, (int?)null, agv.Tag), (storage.APPLYIN_AREA.Value, storage.CELL_ID, storage.STORAGE_TAG));
        Assert.Equal(_run + "S1", Assert.Single(await Database.From<T_STORAGE_LIST>().Where(l => l.STORAGE_ID == storage.STORAGE_ID).Select()).GOODS_BATCH_NO);

        // The conveyor's request without a request number gets a new id; bills become lines.
        var wcs = new PreScanInboundCommand { Barcode = barcode, Source = "210000", Sfc = new[] { "SFC1", "SFC2" } };
        Assert.Empty(await Execute(wcs));
        Assert.StartsWith("IN", wcs.Source);
        // Exactly SFC1 and SFC2 remain, so this pre-scan replaced the earlier batch line instead
        // of adding to it.
        Assert.Equal(new[] { "SFC1", "SFC2" }, (await Database.From<V_STORAGE_LIST>().Where(l => l.STOCK_BARCODE == barcode).Select()).Select(l => l.GOODS_BILL_NO).Order());

        // Unknown material, and a pallet already in a storage cell, are refused.
        var unknown = new PreScanInboundCommand { Barcode = barcode, Source = "300000", Batchs = new[] { new Batch { materialCode = _run + "?", quantity = "1" } } };
        // A batch whose material code is unknown is refused with one notification.
        Assert.Contains("不存在", Assert.Single(await Execute(unknown)).ErrorMessage);
        // An Inbound places the pre-scanned pallet in cell 3211. After that, a further pre-scan is
        // refused.
        Assert.Empty(await Execute(new InboundCommand { Barcode = barcode, Destination = 3211, Lines = new[] { Line(1) } }));
        Assert.Contains("已在立体库内", Assert.Single(await Execute(new PreScanInboundCommand { Barcode = barcode, Source = "300000" })).ErrorMessage);
    }

    [Fact]
    public async Task Freeze_ByFilters_CountsPallets_AndFrozenStockIsNotChosen()
    {
        string a = _run + "F1", b = _run + "F2";
        // A has the older inbound time (two days back), supplier S1 and a manufacture time of 10
        // Jan 15:00. B has supplier S2 and a manufacture date of 1 Feb.
        Assert.Empty(await Execute(new InboundCommand { Barcode = a, Destination = 2211, Lines = new[] { new StockLine { Material = _material, Quantity = 1, Batch = a, Supplier = "S1", ManufacturingDate = new DateTime(2024, 1, 10, 15, 0, 0), InboundTime = DateTime.Now.AddDays(-2) } } }));
        Assert.Empty(await Execute(new InboundCommand { Barcode = b, Destination = 2221, Lines = new[] { new StockLine { Material = _material, Quantity = 1, Batch = b, Supplier = "S2", ManufacturingDate = new DateTime(2024, 2, 1) } } }));
        // The last argument of the pair is the wanted freeze state: true asks for usable stock and
        // false for frozen stock. The result is a cell, or null when nothing matches.
        async Task<int?> Choose(bool enable) => (await Call<int?>("ChooseStorageCell", 110000, _material, enable, "1", "", "", "", "")).Result;
        Assert.Equal(2211, await Choose(true)); // first in, first out

        // No filter at all is refused.
        var none = new PreSetQcStatusCommand { Enable = false };
        Assert.Contains("筛选条件", Assert.Single(await Execute(none)).ErrorMessage);

        // A manufacturing day range includes its last day; the supplier must match too.
        var freeze = new PreSetQcStatusCommand { Enable = false, GoodsCode = _material, ManufacturingDateFrom = new DateTime(2024, 1, 10), ManufacturingDateTo = new DateTime(2024, 1, 10), Supplier = "S1" };
        // A's 15:00 time falls inside a from/to of 10 Jan to 10 Jan, and S1 matches A only, so one
        // pallet is frozen.
        Assert.Empty(await Execute(freeze));
        Assert.Equal(1, freeze.BarcodeCount);
        // With A frozen, usable stock is only B at 2221. Asking for frozen stock finds A at 2211.
        Assert.Equal(2221, await Choose(true));
        Assert.Equal(2211, await Choose(false));

        // HiWMS freezes the other by its serial number: nothing usable is left.
        Assert.Empty(await Execute(new ChangeStoragePropertyCommand { Serialno = b, FreezenStatus = "1" }));
        Assert.Null(await Choose(true));
        // Only recognised status values are accepted. "x" is refused on FreezenStatus.
        Assert.Equal("FreezenStatus", Assert.Single(await Execute(new ChangeStoragePropertyCommand { Serialno = b, FreezenStatus = "x" })).PropertyName);

        // Three barcodes are listed but one does not exist. BarcodeCount counts only the two
        // pallets changed.
        var thaw = new PreSetQcStatusCommand { Enable = true, BarcodeList = new[] { a, b, _run + "none" } };
        Assert.Empty(await Execute(thaw));
        Assert.Equal(2, thaw.BarcodeCount);
        // Both pallets are usable again, and first in, first out picks A again.
        Assert.Equal(2211, await Choose(true));
    }

    [Fact]
    public async Task Agv_RefusesAnUnknownTarget_AndLedFailuresAreOnlyRecorded()
    {
        string refused = _run + "G1", sent = _run + "G2", cancelled = _run + "G3";
        // The request still reaches the stub. The refusal comes back as a single TaskState
        // notification whose value is AgvFail.
        var failure = Assert.Single((await Call<object>("SendAGV", refused, "{\"isAgv\":\"1\",\"slTarget\":\"Z9\"}", 29101)).Notifications);
        Assert.Equal(("TaskState", "AgvFail"), (failure.PropertyName, failure.AttemptedValue));
        // A known target with a request number is sent without any notification.
        Assert.Empty((await Call<object>("SendAGV", sent, "{\"isAgv\":\"1\",\"slTarget\":\"L6-2\",\"requestNo\":\"R1\"}", 22017)).Notifications);
        // AGV cancelled by hand (isAgv "0"): no transport is asked for.
        Assert.Empty((await Call<object>("SendAGV", cancelled, "{\"isAgv\":\"0\",\"slTarget\":\"L6-2\"}", 22017)).Notifications);

        // Only bodies whose barcode has the run prefix are kept, in arrival order.
        var bodies = (await Received("agv")).Select(r => JsonNode.Parse(r["body"].ToString())).Where(b => b["barcode"].ToString().StartsWith(_run)).ToList();
        // The cancelled pallet is absent, so exactly the refused and the sent requests reached the
        // AGV endpoint.
        Assert.Equal(new[] { refused, sent }, bodies.Select(b => b["barcode"].ToString()));
        // The source is the station passed as an int, sent as text. The target is the slTarget
        // from the JSON.
        Assert.Equal(("22017", "L6-2"), (bodies[1]["source"].ToString(), bodies[1]["target"].ToString()));
        var records = await Database.From<T_INTERFACE_RECORD>().Where(r => r.BARCODE == refused || r.BARCODE == sent).OrderBy(r => r.ID).Select();
        // Both calls are logged as outgoing (direction "1") under Agv/dispatch, the refused one as
        // Fail.
        Assert.Equal(new[] { ("Agv/dispatch", "Fail", "1"), ("Agv/dispatch", "Success", "1") }, records.Select(r => (r.METHOD, r.RESULT, r.DIRECTION)));

        // A board the stand-in does not know fails without stopping the caller; a known one shows the text.
        using var scope = _provider.CreateScope();
        var led = scope.ServiceProvider.GetRequiredService<LedService>();
        // An empty board id makes the call fail inside Invoke. Nothing is thrown to the caller,
        // which only a Fail record shows.
        await led.Invoke("", _run, "请搬运");
        await led.Invoke("29101", _run + "出库", "请搬运");
        // The stub lists each board's texts. Board 29101 shows the text sent to it first.
        Assert.Equal(_run + "出库", JsonNode.Parse(await _http.GetStringAsync($"{_stubAddress}/led/boards"))["29101"][0].ToString());
        var shown = await Database.From<T_INTERFACE_RECORD>().Where(r => r.METHOD == "Led/show" && r.PARAM_IN.Contains(_run)).OrderBy(r => r.ID).Select();
        // Ordered by id, the empty-board call is logged Fail and the known board Success.
        Assert.Equal(new[] { "Fail", "Success" }, shown.Select(r => r.RESULT));
    }

    [Fact]
    public async Task HiWmsRefusal_IsKeptForReFeedback()
    {
        string barcode = _run + "H", down = _run + "RD", closed = _run + "RC";
        // HiWMS unreachable: the outbound report fails, the task is told WmsResultFail and the
        // report waits for re-feedback; completing again does not report it twice.
        using (var offline = Build($"http://127.0.0.1:{FreePort()}/hiwms"))
        {
            // The first report fails and tells the task WmsResultFail.
            var failure = Assert.Single((await Call<object>(offline, "SendOutToHiWMS", "ApplyOut", barcode, down, "2")).Notifications);
            Assert.Equal(("TaskState", "WmsResultFail"), (failure.PropertyName, failure.AttemptedValue));
            // Repeating the same report raises nothing, and only one feedback row exists for the
            // request, so the failure is stored once.
            Assert.Empty((await Call<object>(offline, "SendOutToHiWMS", "ApplyOut", barcode, down, "2")).Notifications);
        }
        var waiting = Assert.Single(await Database.From<T_ERROR_FEEDBACK>().Where(f => f.REQUEST_NO == down).Select());
        Assert.Equal(("feedback", "Fail", barcode), (waiting.METHOD, waiting.RESULT, waiting.BARCODE));
        // A task without a request number was not asked for by HiWMS: nothing is reported.
        Assert.Empty((await Call<object>("SendOutToHiWMS", "PalletOut", barcode, null, "2")).Notifications);

        // Re-feedback once HiWMS answers.
        Assert.Empty(await Execute(new BatchReFeedbackCommand { idList = new[] { waiting.ID } }));
        var sent = await Database.From<T_ERROR_FEEDBACK>().Where(f => f.ID == waiting.ID).Single();
        Assert.Equal(("Success", 2), (sent.RESULT, sent.FEEDBACK_COUNT.Value));

        // HiWMS refuses to complete a cancelled request: kept, and refused again on re-feedback.
        Assert.Contains("已接收", (await Call<string>("Reupload", "ApplyOut", barcode, closed, "3")).Result);
        // Completing it is refused, the task gets WmsResultFail, and the refusal reply is kept in
        // PARAM_OUT.
        Assert.Equal("WmsResultFail", Assert.Single((await Call<object>("SendOutToHiWMS", "ApplyOut", barcode, closed, "2")).Notifications).AttemptedValue);
        var refused = Assert.Single(await Database.From<T_ERROR_FEEDBACK>().Where(f => f.REQUEST_NO == closed).Select());
        Assert.Contains("已取消", refused.PARAM_OUT);
        // The refused id and an id that does not exist give two notifications in all.
        var notes = await Execute(new BatchReFeedbackCommand { idList = new[] { refused.ID, -1 } });
        Assert.Equal(2, notes.Count);
        var again = await Database.From<T_ERROR_FEEDBACK>().Where(f => f.ID == refused.ID).Single();
        // The row stays Fail, and its count rises to 2.
        Assert.Equal(("Fail", 2), (again.RESULT, again.FEEDBACK_COUNT.Value));
        // Three HiWMS bodies name the closed request: the Reupload, the refused completion and the
        // re-feedback.
        Assert.Equal(3, (await Received("hiwms")).Count(r => r["body"].ToString().Contains(closed)));
    }
}
