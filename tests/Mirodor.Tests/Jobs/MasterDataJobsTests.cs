/*
 * Runs the command-side services for materials, orders, messages, start-up loading, identity and
 * basic data through ProgramFixture.Call, then reads the stored rows straight from the fixture's
 * Database to check what each call wrote. InitializeAsync awaits _program.Reset before every test,
 * so each test starts from the seed and no ids or rows from one test reach another. Mat, Ord, Msg,
 * Idn and Bas only fix which service interface Call resolves, and Row and Rows build a Where query
 * on an entity type. Flow is internal and static so QueryJobsTests can build the same two-node
 * flow.
 */
using System.Linq.Expressions;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Infrastructure.Configuration;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using C = Mirodor.Application.Command.ViewModels;
using Task = System.Threading.Tasks.Task;

namespace Mirodor.Tests.Jobs;

/// <summary>
/// One test a master-data, order, message, start-up or user job (shared/JOBS.md 30-34; 34 has one
/// for each of its two services), through the command side in the program's own composition, from
/// the seed. The Material shared service GetMaterial is reached through the Task job tests.
/// </summary>
[Collection("Program")]
public sealed class MasterDataJobsTests : IAsyncLifetime
{
    /// <summary>
    /// Shared by every class in the "Program" collection, so xUnit runs those tests one after
    /// another against one program and one database.
    /// </summary>
    private readonly ProgramFixture _program;

    public MasterDataJobsTests(ProgramFixture program) => _program = program;

    /// <summary>
    /// Restores the seed before each test; the InitParam test depends on it when it expects the
    /// seeded boardtime value after its own reset.
    /// </summary>
    public Task InitializeAsync() => _program.Reset();

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task Materials_categories_and_safety_limits_are_created_changed_and_deleted()
    {
        // Create calls answer a pair of the new id and a failure, which is null on success; the
        // failure is ignored here and checked on the later calls.
        var (category, _) = await Mat(s => s.CreateCategory(new C.Category { Code = "AUX", Name = "辅料" }));
        await Mat(s => s.ModifyCategory(new C.Category { Id = category, Code = "AUX", Name = "辅材" }));
        var (id, failure) = await Mat(s => s.CreateMaterial(new C.Material { Category = category, Code = "AX30", Name = "辅料一" }));
        Assert.Null(failure);
        // A second material with an existing code is refused; Item2 is the failure object, whose
        // ErrorMessage carries the text compared here.
        Assert.Equal("物料编码已存在", (await Mat(s => s.CreateMaterial(new C.Material { Code = "AX30", Name = "x" }))).Item2.ErrorMessage);
        Assert.Equal((true, null), await Mat(s => s.ModifyMaterial(new C.Material { Id = id, Code = "AX30", Name = "辅料二" })));

        // The limit starts with warehouses 1 and 2; ModifySafety with only warehouse 2 must
        // replace that list, which the Rows check confirms by finding a single list row.
        var (safety, _) = await Mat(s => s.CreateSafety(new C.Safety { Material = id, Warehouse = new[] { 1, 2 } }));
        await Mat(s => s.ModifySafety(new C.Safety { Id = safety, Material = id, Warehouse = new[] { 2 }, LowerLimit = 2 }));
        Assert.Equal(2m, (await Row<T_GOODS_SAFETY>(s => s.SAFETY_ID == safety)).LOWER_LIMIT);
        Assert.Equal(new[] { 2 }, (await Rows<T_GOODS_SAFETY_LIST>(l => l.SAFETY_ID == safety)).Select(l => l.WAREHOUSE_ID));

        // Delete calls answer only the ids they actually removed, so the unknown 999 is dropped
        // from the answer instead of failing the call.
        Assert.Equal(new[] { safety }, await Mat(s => s.DeleteSafety(new[] { safety, 999 })));
        Assert.Equal(new[] { id }, await Mat(s => s.DeleteMaterial(new[] { id, 999 })));
        Assert.Equal(new[] { category }, await Mat(s => s.DeleteCategory(new[] { category })));
        // After deletion the material and category rows are still present, with their modified
        // names and flags false, while the safety row is gone; material and category deletion only
        // clears the flag.
        var goods = await Row<T_GOODS_MAIN>(g => g.GOODS_ID == id);
        var cls = await Row<T_GOODS_CLASS>(c => c.CLASS_ID == category);
        Assert.Equal(("辅料二", false, "辅材", false), (goods.GOODS_NAME, goods.GOODS_FLAG.Value, cls.CLASS_NAME, cls.CLASS_FLAG.Value));
        Assert.Null(await Row<T_GOODS_SAFETY>(s => s.SAFETY_ID == safety));
    }

    [Fact]
    public async Task Order_types_flows_and_orders_are_created_changed_and_deleted()
    {
        var (type, _) = await Ord(s => s.CreateType(new C.Ordtyp { Code = "IN", Name = "入库单" }));
        var (flow, _) = await Ord(s => s.CreateFlow(Flow(type)));
        // Flow numbers its nodes 1 and 2 on the client; the stored ids are database ids, so they
        // are sorted, the lower taken as the first node, and the stored path must join them in
        // that order.
        var nodes = (await Rows<T_PLAN_FLOW_NODE>(n => n.FLOW_ID == flow)).Select(n => n.NODE_ID).Order().ToArray();
        var path = await Row<T_PLAN_FLOW_PATH>(p => p.FLOW_ID == flow);
        Assert.Equal((nodes[0], nodes[1]), (path.PATH_SOURCE.Value, path.PATH_TARGET.Value));

        // Executing is 1 on the only line, which is what the unforced DeleteOrder below treats as
        // a line in progress.
        var order = new C.Order { Type = type, Flow = flow, No = "RK31", Lines = new[] { new C.Order.Line { Material = 1, Quantity = 5, Executing = 1 } } };
        var (id, _) = await Ord(s => s.CreateOrder(order));
        // The new order's node is recorded before ModifyOrder moves it, to show it started at the
        // first node.
        var first = (await Row<T_PLAN_MAIN>(p => p.PLAN_ID == id)).PLAN_NODE;
        Assert.Equal("单号已存在", (await Ord(s => s.CreateOrder(order))).Item2.ErrorMessage);
        (order.Id, order.Node) = (id, nodes[1]);
        // Setting Id and Node turns the same view model into a modification that moves the order
        // to the second node.
        Assert.Equal((true, null), await Ord(s => s.ModifyOrder(order)));
        Assert.Equal((nodes[0], nodes[1]), (first, (await Row<T_PLAN_MAIN>(p => p.PLAN_ID == id)).PLAN_NODE));

        // a line still in progress keeps the order unless the deletion is forced
        await _program.Call((IOrderService s) => s.DeleteOrder(id, false));
        // The answer of DeleteOrder is not checked; the order row still existing is what shows the
        // unforced deletion was refused.
        Assert.NotNull(await Row<T_PLAN_MAIN>(p => p.PLAN_ID == id));
        await _program.Call((IOrderService s) => s.DeleteOrder(id, true));
        // The forced deletion removes the order's lines from T_PLAN_LIST.
        Assert.Empty(await Rows<T_PLAN_LIST>(l => l.PLAN_ID == id));

        // With the order gone, its flow and type can be deleted; deleting the type again fails
        // with the not-found message.
        Assert.Equal((true, null), await Ord(s => s.DeleteFlow(flow)));
        Assert.Equal((true, null), await Ord(s => s.DeleteType(type)));
        Assert.Equal("类型不存在", (await Ord(s => s.DeleteType(type))).Item2.ErrorMessage);
    }

    [Fact]
    public async Task Messages_reach_their_users_who_mark_and_delete_their_own_copies()
    {
        // Connect stores the token under the connection id; Disconnect removes that row, so Row
        // then answers null.
        await _program.Call((IMessageService s) => s.Connect("token", "c32"));
        Assert.Equal("token", (await Row<T_SYS_CONNECTION>(c => c.CONNECTION_ID == "c32")).CONNECTION_TOKEN);
        await _program.Call((IMessageService s) => s.Disconnect("token", "c32"));
        Assert.Null(await Row<T_SYS_CONNECTION>(c => c.CONNECTION_ID == "c32"));

        // Sending to users 1 and 2 answers true; sending with no user answers false.
        Assert.True(await Msg(s => s.SendMessage(new C.Message { Subject = "盘点" }, 1, 2)));
        Assert.False(await Msg(s => s.SendMessage(new C.Message { Subject = "无人" })));
        var id = (await Row<T_SYS_MESSAGE>(m => m.MESSAGE_SUBJECT == "盘点")).MESSAGE_ID;
        // Marking answers the ids whose read flag changed, so marking the same message read a
        // second time answers an empty list.
        Assert.Equal(new[] { id }, await Msg(s => s.MarkMessage(1, new[] { id }, true)));
        Assert.Empty(await Msg(s => s.MarkMessage(1, new[] { id }, true)));
        // Deleting removes only user 1's copy; user 2's copy stays and is still unread.
        Assert.Equal(new[] { id }, await Msg(s => s.DeleteMessage(1, new[] { id })));
        var left = (await Rows<T_SYS_MESSAGE_LIST>(l => l.MESSAGE_ID == id)).Single();
        Assert.Equal((2, false), (left.USER_ID, left.READ_FLAG.Value));
    }

    [Fact]
    public async Task InitParam_and_InitBlacklist_load_the_tables_where_the_program_reads_them()
    {
        // The parameter and two blacklist rows, one active and one flagged off, are written
        // straight to the database before Load copies them into the program.
        await _program.Database.From<T_SYS_PARAM>().Where(p => p.PARAM_CODE == "boardtime").Update(p => new T_SYS_PARAM { PARAM_VALUE = "4:00:00" });
        var on = (int)await _program.Database.Insert(new T_SYS_BLACKLIST { BLACKLIST_ADDRESS = "127.0.0.33", BLACKLIST_FLAG = true });
        await _program.Database.Insert(new T_SYS_BLACKLIST { BLACKLIST_ADDRESS = "127.0.0.34", BLACKLIST_FLAG = false });
        await Load();

        // Parameters.Values is read through the type itself, where InitParam put the loaded
        // values.
        Assert.Equal("4:00:00", Parameters.Values["boardtime"]);
        Assert.Equal(on, (await Blacklist("127.0.0.33")).Id);
        // The address whose flag is false is not answered by GetBlacklist.
        Assert.Null(await Blacklist("127.0.0.34"));

        // a reload replaces what was loaded, as the start does with the seed
        await _program.Reset();
        // The checks follow this second Load, so the values they see come from the reset seed,
        // with the inserted blacklist rows gone.
        await Load();
        Assert.Equal("3:00:00", Parameters.Values["boardtime"]);
        Assert.Null(await Blacklist("127.0.0.33"));
    }

    [Fact]
    public async Task Identity_logs_in_and_changes_avatar_and_passwords()
    {
        // The seed holds the account "admin" with password "admin" and user id 1; Login answers
        // the user id and a null failure.
        var admin = new C.User { Account = "admin", Password = "admin" };
        Assert.Equal((1, null), await Idn(s => s.Login(admin)));
        Assert.Equal((true, null), await Idn(s => s.ModifyAvatar(new C.User { Id = 1, Avatar = "QUJD" })));
        Assert.Equal("QUJD", (await Row<T_SYS_USER>(u => u.USER_ID == 1)).USER_AVATAR);

        // ModifyPassword checks the current password first; after the change the old password
        // fails login, and InitializePassword sets a password without asking for the current one,
        // so the seed login works again.
        Assert.Equal("原密码错误", (await Idn(s => s.ModifyPassword(new Password { Id = 1, Current = "x", Replacement = "p2" }))).Item2.ErrorMessage);
        Assert.Equal((true, null), await Idn(s => s.ModifyPassword(new Password { Id = 1, Current = "admin", Replacement = "p2" })));
        Assert.Equal("账号或密码错误", (await Idn(s => s.Login(admin))).Item2.ErrorMessage);
        Assert.Equal((true, null), await Idn(s => s.InitializePassword(new Password { Id = 1, Replacement = "admin" })));
        Assert.Equal((1, null), await Idn(s => s.Login(admin)));
    }

    [Fact]
    public async Task Basic_creates_and_changes_roles_users_and_dictionary_items()
    {
        var (role, _) = await Bas(s => s.CreateRole(new Role { Name = "库管" }));
        Assert.Equal((true, null), await Bas(s => s.ModifyRole(new Role { Id = role, Name = "仓管" })));
        Assert.Equal("仓管", (await Row<T_SYS_ROLE>(r => r.ROLE_ID == role)).ROLE_NAME);

        // The user is created with the new role, and the password given here is what Login then
        // accepts, answering the new user's id.
        var (user, _) = await Bas(s => s.CreateUser(new C.User { Name = "张三", Account = "zhang", Password = "pw", Role = new[] { role } }));
        Assert.Equal((user, null), await Idn(s => s.Login(new C.User { Account = "zhang", Password = "pw" })));
        // Changing the account to one another user already holds is refused.
        Assert.Equal("账号已存在", (await Bas(s => s.ModifyUser(new C.User { Id = user, Name = "张三", Account = "admin" }))).Item2.ErrorMessage);
        // Role on ModifyUser replaces the user's roles, so only role 1 remains.
        await Bas(s => s.ModifyUser(new C.User { Id = user, Name = "张三", Account = "zhang", Role = new[] { 1 } }));
        Assert.Equal(new[] { 1 }, (await Rows<T_SYS_USER_ROLE>(r => r.USER_ID == user)).Select(r => r.ROLE_ID));

        // an item of the dictionary named by its code
        var (item, _) = await Bas(s => s.CreateItem(new Item { ItemCode = "goodsAgeStatus", Code = "3", Name = "呆滞" }));
        // Moving the new item into dictionary 1 with code "1" is refused as a duplicate code; with
        // code "3" the move succeeds and the row then has ITEM_ID 1.
        Assert.Equal("字典项编码已存在", (await Bas(s => s.ModifyItem(new Item { ItemListId = item, ItemId = 1, Code = "1", Name = "x" }))).Item2.ErrorMessage);
        await Bas(s => s.ModifyItem(new Item { ItemListId = item, ItemId = 1, Code = "3", Name = "冻结" }));
        var row = await Row<T_SYS_ITEM_LIST>(l => l.ITEM_LIST_ID == item);
        Assert.Equal((1, "冻结"), (row.ITEM_ID.Value, row.ITEM_LIST_NAME));
    }

    /// <summary>A flow of two nodes, numbered by the client 1 and 2 and joined by a path; the first allows "edit" to the type.</summary>
    internal static C.Flow Flow(int type) => new()
    {
        Name = "入库流程",
        Nodes = new[] { new C.Flow.Node { Id = 1, Name = "新建", Detail = new Dictionary<int, string[][]> { [type] = new[] { new[] { "edit" } } } }, new C.Flow.Node { Id = 2, Name = "入库" } },
        Paths = new[] { new C.Flow.Path { Source = 1, Target = 2 } },
    };

    /// <summary>
    /// These helpers only fix the service type, so each lambda's parameter type is inferred and
    /// Call can resolve that service.
    /// </summary>
    private Task<T> Mat<T>(Func<IMaterialService, Task<T>> call) => _program.Call(call);

    private Task<T> Ord<T>(Func<IOrderService, Task<T>> call) => _program.Call(call);

    private Task<T> Msg<T>(Func<IMessageService, Task<T>> call) => _program.Call(call);

    private Task<T> Idn<T>(Func<IIdentityService, Task<T>> call) => _program.Call(call);

    private Task<T> Bas<T>(Func<IBasicService, Task<T>> call) => _program.Call(call);

    /// <summary>
    /// Answers the single matching row, or null when none matches, as the checks after the
    /// deletions and Disconnect expect.
    /// </summary>
    private Task<T> Row<T>(Expression<Func<T, bool>> where) => _program.Database.From<T>().Where(where).Single();

    private async Task<List<T>> Rows<T>(Expression<Func<T, bool>> where) => (await _program.Database.From<T>().Where(where).Select()).ToList();

    /// <summary>
    /// Runs both start-up loads, which fill Parameters.Values and the blacklist that GetBlacklist
    /// answers from.
    /// </summary>
    private async Task Load()
    {
        await _program.Call((IAppService s) => s.InitParam());
        await _program.Call((IAppService s) => s.InitBlacklist());
    }

    /// <summary>
    /// The query-side IAppService shares its name with the command-side one imported above, hence
    /// the full names.
    /// </summary>
    private Task<Mirodor.Application.Query.ViewModels.Blacklist> Blacklist(string address) =>
        _program.Call((Mirodor.Application.Query.Interfaces.IAppService s) => s.GetBlacklist(address));
}
