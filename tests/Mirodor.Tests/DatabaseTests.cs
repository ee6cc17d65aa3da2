using System.Linq.Expressions;
using AutoMapper;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;

namespace Mirodor.Tests;

// Test-only tables (named like the classes), created and dropped by the fixture.
public class DBTEST_ITEM
{
    public int ID { get; set; }
    public string NAME { get; set; }
    public decimal QTY { get; set; }
    public int? CLASS_ID { get; set; }
    public bool? FLAG { get; set; }
    public DateTime? BEGIN_TIME { get; set; }
    public string REMARK { get; set; }
}

public class DBTEST_LINE
{
    public int LINE_ID { get; set; }
    public int ITEM_ID { get; set; }
    public string CODE { get; set; }
}

public class DBTEST_VIEW
{
    public int Id { get; set; }
    public string Title { get; set; }
    public decimal Quantity { get; set; }
    public int? ClassId { get; set; }
}

public sealed class DbTestFixture : IDisposable
{
    public IDefaultDb Db { get; } = new DefaultDb(TestDatabase.ConnectionString);

    public DbTestFixture()
    {
        Db.Execute(@"DROP TABLE IF EXISTS DBTEST_ITEM, DBTEST_LINE;
CREATE TABLE DBTEST_ITEM (ID INT AUTO_INCREMENT PRIMARY KEY, NAME VARCHAR(50), QTY DECIMAL(18,3) NOT NULL DEFAULT 0,
  CLASS_ID INT NULL, FLAG TINYINT(1) NULL, BEGIN_TIME DATETIME NULL, REMARK VARCHAR(50) NULL);
CREATE TABLE DBTEST_LINE (LINE_ID INT AUTO_INCREMENT PRIMARY KEY, ITEM_ID INT NOT NULL, CODE VARCHAR(20));
INSERT INTO DBTEST_ITEM (NAME, QTY, CLASS_ID, FLAG, BEGIN_TIME, REMARK) VALUES
  ('apple', 10, 1, 1, '2024-01-01 08:00:00', 'a%b'),
  ('apricot', 5, 2, NULL, '2024-01-02 09:30:00', 'a_b'),
  ('banana', 0, NULL, 0, '2024-01-08 10:00:00', NULL),
  ('#@pal', 2, 5, 1, '2024-02-01 12:00:00', ''),
  ('cherry', 7.5, 2, 1, NULL, 'x');
INSERT INTO DBTEST_LINE (ITEM_ID, CODE) VALUES (1, 'L1'), (1, 'L2'), (2, 'L3');").GetAwaiter().GetResult();
    }

    public void Dispose() => Db.Execute("DROP TABLE IF EXISTS DBTEST_ITEM, DBTEST_LINE").GetAwaiter().GetResult();
}

public class DatabaseTests : IClassFixture<DbTestFixture>
{
    private readonly IDefaultDb _db;

    public DatabaseTests(DbTestFixture fixture) => _db = fixture.Db;

    private async Task<int[]> Ids(Expression<Func<DBTEST_ITEM, bool>> predicate) =>
        (await _db.From<DBTEST_ITEM>().Where(predicate).OrderBy(r => r.ID).Select()).Select(r => r.ID).ToArray();

    [Fact]
    public async Task Filters()
    {
        Assert.Equal(new[] { 1, 4, 5 }, await Ids(r => r.FLAG == true));
        Assert.Equal(new[] { 2 }, await Ids(r => r.FLAG == null));
        Assert.Equal(new[] { 3 }, await Ids(r => r.FLAG == (bool?)false));
        Assert.Equal(new[] { 1 }, await Ids(r => r.CLASS_ID.HasValue && !(r.CLASS_ID.Value > 1)));
        Assert.Equal(new[] { 1, 2, 5 }, await Ids(r => r.QTY > r.CLASS_ID));
        Assert.Equal(new[] { 2, 3, 5 }, await Ids(r => r.NAME.StartsWith("#@") == false && (r.CLASS_ID == 2 || r.CLASS_ID == null)));
        Assert.Equal(new[] { 1 }, await Ids(r => r.REMARK.Contains("%")));
        Assert.Equal(new[] { 2 }, await Ids(r => r.REMARK.EndsWith("_b")));
        Assert.Equal(new[] { 4 }, await Ids(r => r.REMARK == string.Empty));

        // Captured values, members of captured objects and calls on them are evaluated before the query runs.
        DateTime? from = new DateTime(2024, 1, 1), to = new DateTime(2024, 1, 1);
        var filter = new { Name = "apple" };
        string none = null;
        Assert.Equal(new[] { 1 }, await Ids(r => r.BEGIN_TIME >= from && r.BEGIN_TIME <= to.Value.AddDays(1) && r.NAME == filter.Name));
        Assert.Equal(new[] { 3 }, await Ids(r => r.CLASS_ID == null && r.REMARK == none));

        // Where changes the schema in place (a dropped result still filters) and may follow OrderBy.
        var schema = _db.From<DBTEST_ITEM>();
        schema.Where(r => r.CLASS_ID == 2);
        var rows = (await schema.OrderBy(r => r.ID).Where(r => r.QTY > 6).Select()).ToList();
        Assert.Equal(5, Assert.Single(rows).ID);

        // Column values come back as the property types.
        var apple = await _db.From<DBTEST_ITEM>().Where(r => r.ID == 1).Single();
        Assert.Equal((10m, 1, true, new DateTime(2024, 1, 1, 8, 0, 0)), (apple.QTY, apple.CLASS_ID.Value, apple.FLAG.Value, apple.BEGIN_TIME.Value));
        Assert.Null((await _db.From<DBTEST_ITEM>().Where(r => r.ID == 2).SingleAsync()).FLAG);
        Assert.Null(await _db.From<DBTEST_ITEM>().Where(r => r.ID == 99).Single());
    }

    [Fact]
    public async Task InAndSubQuery()
    {
        int[] ids = { 1, 3 };
        var names = new List<string> { "banana" };
        var empty = new int[0];
        Assert.Equal(new[] { 1, 3 }, await Ids(r => ids.Contains(r.ID)));
        Assert.Equal(new[] { 3 }, await Ids(r => names.Contains(r.NAME)));
        Assert.Empty(await Ids(r => empty.Contains(r.ID)));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, await Ids(r => !empty.Contains(r.ID)));

        var lines = _db.From<DBTEST_LINE>().Where(l => l.CODE != "L3").Query(l => l.ITEM_ID);
        Assert.Equal(new[] { 1 }, await Ids(r => lines.Contains(r.ID)));
        Assert.Equal(new[] { 2, 3, 4, 5 }, await Ids(r => !lines.Contains(r.ID) && r.QTY >= 0));
        // A NULL in the sub-query does not empty a NOT IN.
        var classes = _db.From<DBTEST_ITEM>().Where(r => r.QTY < 1 || r.QTY > 9).Query(r => r.CLASS_ID);
        Assert.Equal(new[] { 2, 4, 5 }, await Ids(r => !classes.Contains(r.CLASS_ID)));
    }

    [Fact]
    public async Task AggregatesAndCase()
    {
        var schema = _db.From<DBTEST_ITEM>().Where(r => r.ID < 5);
        var row = await schema.Single(r => new
        {
            Count = Function.Count(r.ID),
            Qty = Function.Sum(r.QTY),
            Flagged = Function.Availability(Function.Case.When(r.FLAG == true).Then(1).Else(0)).Default(0).Sum(),
            Classed = Function.Availability(Function.Count(r.ID) - Function.Availability(Function.Sum(Function.Case.When(r.CLASS_ID == null).Then(1).Else(0)), 0), 0)
        });
        Assert.Equal((4, 17m, 2, 3), (row.Count, row.Qty, row.Flagged, row.Classed));
        Assert.Equal(0m, (await _db.From<DBTEST_ITEM>().Where(r => r.ID < 0).Single(r => new { Qty = Function.Sum(r.QTY) })).Qty);

        // DateFun labels: day yyyy-MM-dd, week the Monday, month yyyy-MM.
        foreach (var (type, expected) in new[]
        {
            ("day", "2024-01-01:1 2024-01-02:1 2024-01-08:1 2024-02-01:1"),
            ("week", "2024-01-01:2 2024-01-08:1 2024-01-29:1"),
            ("month", "2024-01:3 2024-02:1")
        })
        {
            var buckets = await _db.From<DBTEST_ITEM>().Where(r => r.BEGIN_TIME != null)
                .Select(r => new { Date = Function.DateFun(r.BEGIN_TIME.Value, type, "yyyy-MM-dd"), Count = Function.Count(r.ID) })
                .GroupBy(r => r.Date).OrderBy(r => r.Date);
            Assert.Equal(expected, string.Join(" ", buckets.Select(b => $"{b.Date}:{b.Count}")));
        }

        // DATE_FORMAT values compared as strings and used in arithmetic.
        var strFrom = new TimeSpan(9, 0, 0).ToString();
        Assert.Equal(new[] { 2, 3, 4 }, await Ids(r => Compare.GreaterThanOrEqual(Function.From(r.BEGIN_TIME, "%H:%i:%s"), strFrom)));
        Assert.Equal(new[] { 2, 3, 4 }, await Ids(r => Function.From(r.BEGIN_TIME, "%H") * 3600 + Function.From(r.BEGIN_TIME, "%i") * 60 >= "34200"));
    }

    [Fact]
    public async Task Grouping()
    {
        var schema = _db.From<DBTEST_ITEM>().Where(r => r.CLASS_ID != null);
        var groups = await schema.Select(r => new { r.CLASS_ID, value = Function.Sum(r.QTY), n = Function.Count(r.ID) })
            .GroupBy(r => r.CLASS_ID).OrderBy(r => r.CLASS_ID);
        Assert.Equal("1:10:1 2:12.5:2 5:2:1", string.Join(" ", groups.Select(g => $"{g.CLASS_ID}:{g.value:0.##}:{g.n}")));
        // The projection's grouping does not stay on the schema.
        Assert.Equal(4, (await schema.Single(r => new { Count = Function.Count(r.ID) })).Count);
        var byClass = await _db.From<DBTEST_ITEM>().GroupBy(r => r.CLASS_ID).OrderBy(r => r.CLASS_ID, SortOrder.Desc).Select(r => new { r.CLASS_ID, n = Function.Count(r.ID) });
        Assert.Equal("5:1 2:2 1:1 :1", string.Join(" ", byClass.Select(g => $"{g.CLASS_ID}:{g.n}")));

        var joined = _db.From<DBTEST_ITEM, DBTEST_LINE>();
        joined.Join(Join.Inner, (i, l) => l.ITEM_ID == i.ID);
        var perItem = await joined.Where((i, l) => l.CODE != "X").GroupBy((i, l) => i.NAME).OrderBy((i, l) => i.NAME, SortOrder.Desc)
            .Select((i, l) => new { name = i.NAME, value = Function.Count(l.LINE_ID) });
        Assert.Equal("apricot:1 apple:2", string.Join(" ", perItem.Select(p => $"{p.name}:{p.value}")));

        var remarks = await _db.From<DBTEST_ITEM>().OrderBy(r => r.ID).Select(r => new { r.ID, REMARK = string.IsNullOrEmpty(r.REMARK) ? "-" : r.REMARK });
        Assert.Equal("a%b a_b - - x", string.Join(" ", remarks.Select(r => r.REMARK)));
    }

    [Fact]
    public async Task SortThroughMap()
    {
        var mapper = new MapperConfiguration(c => c.CreateMap<DBTEST_ITEM, DBTEST_VIEW>()
            .ForMember(d => d.Title, o => o.MapFrom(s => s.NAME))
            .ForMember(d => d.Quantity, o => o.MapFrom(s => s.QTY))
            .ForMember(d => d.ClassId, o => o.MapFrom(s => s.CLASS_ID))).CreateMapper();
        async Task<int[]> Sorted(Func<ISchema<DBTEST_ITEM>, ISchema<DBTEST_ITEM>> sort) =>
            (await sort(_db.From<DBTEST_ITEM>()).Select()).Select(r => r.ID).ToArray();

        Assert.Equal(new[] { 5, 3, 2, 1, 4 }, await Sorted(s => s.Sort<DBTEST_ITEM, DBTEST_VIEW>("title desc", mapper)));
        Assert.Equal(new[] { 1, 5, 2, 4, 3 }, await Sorted(s => s.Sort<DBTEST_ITEM, DBTEST_VIEW>("-Quantity,title", mapper)));
        // Sort terms come first, OrderBy breaks the ties; null and unknown names add nothing.
        Assert.Equal(new[] { 3, 1, 5, 2, 4 }, await Sorted(s => s.Sort("classId", mapper).OrderBy(r => r.ID, SortOrder.Desc)));
        Assert.Equal(new[] { 5, 4, 3, 2, 1 }, await Sorted(s => s.Sort("nothing;drop", mapper).Sort(null, mapper).OrderBy(r => r.ID, SortOrder.Desc)));
    }

    [Fact]
    public async Task Paging()
    {
        async Task<int[]> Page(int? offset, int? limit) =>
            (await _db.From<DBTEST_ITEM>().OrderBy(r => r.ID).Page(offset, limit).Select()).Select(r => r.ID).ToArray();
        Assert.Equal(new[] { 2, 3 }, await Page(1, 2));
        Assert.Equal(new[] { 4, 5 }, await Page(3, null));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, await Page(null, null));
    }

    [Fact]
    public async Task RawSql()
    {
        const string sql = "SELECT NAME AS name, QTY AS qty FROM DBTEST_ITEM WHERE CLASS_ID = @id OR (@id IS NULL AND CLASS_ID IS NULL) ORDER BY ID";
        // Started and awaited after other commands: each command has its own connection.
        var pending = _db.SqlQuery<dynamic>(sql, new Dictionary<string, object> { { "@id", 2 } });
        var nullRow = (await _db.SqlQuery<dynamic>(sql, new Dictionary<string, object> { { "@id", null } })).Single();
        var rows = (await pending).ToList();
        Assert.Equal(("apricot", 5m, "cherry", "banana"), ((string)rows[0].name, (decimal)rows[0].qty, (string)rows[1].name, (string)nullRow.name));
        Assert.Equal(5L, (long)(await _db.Query<dynamic>("SELECT COUNT(1) AS count FROM DBTEST_ITEM")).FirstOrDefault().count);
    }

    [Fact]
    public async Task InsertUpdateDelete()
    {
        var id = await _db.Insert(new DBTEST_ITEM { NAME = "temp", QTY = 1, REMARK = "r" });
        Assert.True(id > 5);
        var updated = await _db.From<DBTEST_ITEM>().Where(r => r.ID == id).Update(r => new DBTEST_ITEM { QTY = r.QTY + 2, REMARK = null, FLAG = true });
        var item = await _db.From<DBTEST_ITEM>().Where(r => r.ID == id).Single();
        Assert.Equal((1, 3m, (string)null, true, (int?)null), (updated, item.QTY, item.REMARK, item.FLAG.Value, item.CLASS_ID));
        Assert.Equal(1, await _db.Execute("UPDATE DBTEST_ITEM SET REMARK = @r WHERE ID = @id", new Dictionary<string, object> { { "@r", "x" }, { "@id", id } }));
        Assert.Equal(1, await _db.From<DBTEST_ITEM>().Where(r => r.REMARK == "x" && r.ID == id).Delete());
        Assert.Null(await _db.From<DBTEST_ITEM>().Where(r => r.ID == id).Single());
    }
}
