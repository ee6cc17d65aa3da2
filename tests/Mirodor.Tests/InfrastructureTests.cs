using Mirodor.Infrastructure.Configuration;
using Mirodor.Infrastructure.Utilities;
using MySqlConnector;

namespace Mirodor.Tests;

/// <summary>
/// Configuration and Utilities of Mirodor.Infrastructure, and the seed layout the Task jobs
/// rest on.
/// </summary>
public class InfrastructureTests
{
    private sealed class Node
    {
        public int Id { get; set; }
        public int? Parent { get; set; }
    }

    [Fact]
    public void Tree_nests_items_under_their_parent_and_keeps_order()
    {
        var tree = new Tree<Node>(new[]
        {
            new Node { Id = 1, Parent = 0 },
            new Node { Id = 2, Parent = 1 },
            new Node { Id = 3, Parent = 2 },
            new Node { Id = 4, Parent = 1 },
            new Node { Id = 5, Parent = null },
            new Node { Id = 6, Parent = 99 },   // parent unknown: a root
            new Node { Id = 7, Parent = 7 },    // its own parent: a root
            new Node { Id = 8, Parent = 9 },    // 8 and 9 form a cycle: left out
            new Node { Id = 9, Parent = 8 },
        }, nameof(Node.Id), nameof(Node.Parent));

        Assert.Equal(new[] { 1, 5, 6, 7 }, tree.Select(n => n.Value.Id));
        Assert.Equal(new[] { 2, 4 }, tree[0].Children.Select(n => n.Value.Id));
        Assert.Equal(3, Assert.Single(tree[0].Children[0].Children).Value.Id);
        Assert.Empty(new Tree<Node>(null, nameof(Node.Id), nameof(Node.Parent)));
        Assert.Throws<ArgumentException>(() => new Tree<Node>(new Node[0], "Code", nameof(Node.Parent)));
    }

    [Fact]
    public void JsonHelper_reads_node_actions_and_gives_default_for_no_text()
    {
        var detail = JsonHelper.Deserialize<IDictionary<int, string[][]>>("{\"1\":[[\"edit\",\"goto\"],[\"cancel\"]]}");

        Assert.Equal(new[] { "edit", "goto" }, detail[1][0]);
        Assert.Equal(new[] { "cancel" }, detail[1][1]);
        Assert.Null(JsonHelper.Deserialize<IDictionary<int, string[][]>>(null));
        Assert.Null(JsonHelper.Deserialize<IDictionary<int, string[][]>>(" "));
        Assert.ThrowsAny<Exception>(() => JsonHelper.Deserialize<IDictionary<int, string[][]>>("{\"1\":"));
    }

    [Theory]
    [InlineData("M2C0001", "M2C")]
    [InlineData("M2", "M2")]
    [InlineData(null, null)]
    public async Task BarcodeInterpreter_gives_the_first_three_characters(string barcode, string pallet)
    {
        Assert.Equal(pallet, await new BarcodeInterpreter().Interpret(barcode));
    }

    [Theory]
    [InlineData("M2C01", true)]
    [InlineData("W1JPB-0001_A", true)]
    [InlineData("M2C0", false)]                // shorter than the five characters handlers cut
    [InlineData("#@M2C0001", false)]
    [InlineData("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA", false)] // 51: longer than STOCK_BARCODE
    [InlineData("托盘00001", false)]
    [InlineData("", false)]
    [InlineData(null, false)]
    public async Task BarcodeValidator_accepts_5_to_50_letters_digits_dash_underscore(string barcode, bool valid)
    {
        Assert.Equal(valid, await new BarcodeValidator().Validate(barcode));
    }

    [Fact]
    public async Task Seed_holds_the_stations_pallets_and_double_deep_cells_the_task_jobs_name()
    {
        await using var connection = new MySqlConnection(TestDatabase.ConnectionString);
        await connection.OpenAsync();
        async Task<List<object[]>> Rows(string sql)
        {
            await using var command = new MySqlCommand(sql, connection);
            await using var reader = await command.ExecuteReaderAsync();
            var rows = new List<object[]>();
            while (await reader.ReadAsync())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        // Stations are found by id and by device; devices 1xxxx are warehouse 1, 2xxxx warehouse 2.
        var stations = await Rows("SELECT CELL_ID, CELL_CODE, WAREHOUSE_ID FROM T_WH_CELL WHERE CELL_TYPE = 'Station'");
        foreach (var device in new[] { 12123, 12226, 12201, 22123, 22226, 22201, 22017, 29101 })
        {
            var station = Assert.Single(stations, s => Convert.ToInt32(s[0]) == device);
            Assert.Equal(device.ToString(), station[1]);
            Assert.Equal(device / 10000, Convert.ToInt32(station[2]));
        }

        // ApplyOut from a station asks for the material whose code is the station's first pallet
        // type: goods 5 at 12123, goods 9 at 22123; that is the type of the empty pallet's barcode.
        var interpreter = new BarcodeInterpreter();
        foreach (var (station, goods) in new[] { (12123, 5), (22123, 9) })
        {
            var pallet = (string)(await Rows($"SELECT CELL_PALLET FROM T_WH_CELL WHERE CELL_ID = {station}"))[0][0];
            var code = (string)(await Rows($"SELECT GOODS_CODE FROM T_GOODS_MAIN WHERE GOODS_ID = {goods}"))[0][0];
            Assert.Equal(pallet.Split(',')[0], code);
            Assert.Equal(code, await interpreter.Interpret(code + "0001"));
        }

        // Every far cell has the near cell that blocks it, and every laneway has an out path.
        Assert.Empty(await Rows(@"SELECT f.CELL_ID FROM T_WH_CELL f WHERE f.CELL_TYPE = 'Cell' AND f.CELL_DEEP = 2 AND NOT EXISTS
            (SELECT 1 FROM T_WH_CELL n WHERE n.CELL_TYPE = 'Cell' AND n.CELL_DEEP = 1 AND n.CELL_LANEWAY = f.CELL_LANEWAY
             AND n.CELL_ROW = f.CELL_ROW AND n.CELL_COLUMN = f.CELL_COLUMN AND n.CELL_TIER = f.CELL_TIER)"));
        Assert.NotEmpty(await Rows("SELECT 1 FROM T_WH_CELL WHERE CELL_TYPE = 'Cell' AND CELL_DEEP = 2"));
        Assert.Empty(await Rows(@"SELECT DISTINCT c.CELL_LANEWAY FROM T_WH_CELL c WHERE c.CELL_TYPE = 'Cell' AND NOT EXISTS
            (SELECT 1 FROM T_WH_PATH p WHERE p.PATH_TYPE = 'Outfeed' AND p.CELL_LANEWAY = c.CELL_LANEWAY)"));

        // A cache is found by its area: its id is the area id.
        Assert.Empty(await Rows("SELECT CELL_ID FROM T_WH_CELL WHERE CELL_TYPE = 'Cache' AND CELL_ID <> AREA_ID"));
    }
}
