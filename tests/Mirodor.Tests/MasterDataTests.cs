/*
 * Runs the commands of the material, order, message, app, identity and basic domains through the
 * command bus of one shared service provider, against the MariaDB database at the test connection
 * string. Run sends one command in its own scope and answers the first notification's error
 * message, or null on success. Handlers write results back onto the command's own properties, such
 * as Id or a trimmed id array, and the tests read them there after Run. Rows are checked through a
 * separate DefaultDb, and each finally block deletes the test's rows by code or id with raw SQL
 * through Sql, so cleanup happens even when an assertion has thrown.
 */
using Microsoft.Extensions.DependencyInjection;
using Mirodor.Domain;
using Mirodor.Domain.Basic.Commands;
using Mirodor.Domain.Identity.Commands;
using Mirodor.Domain.Material.Commands;
using Mirodor.Domain.Message.Commands;
using Mirodor.Domain.Order.Commands;
using Mirodor.Domain.Order.Models;
using Mirodor.Infrastructure.Configuration;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Tests
{
    /// <summary>
    /// Materials, orders, messages, start-up loaders, identity and basic data, through their
    /// domains' commands on the bus against MariaDB. Every row a test adds carries a code that
    /// starts with "T-OTH" and is removed at its end.
    /// </summary>
    public class MasterDataTests
    {
        /// <summary>
        /// Static, so it is built once and shared by every test in the class; the scoped services
        /// are still new for each command because Run opens a scope per call.
        /// </summary>
        private static readonly ServiceProvider Provider = Build();

        private static ServiceProvider Build()
        {
            var services = new ServiceCollection();
            // Scoped, so each scope opened by Run gets its own DefaultDb over the test database.
            services.AddScoped<IDefaultDb>(_ => new DefaultDb(TestDatabase.ConnectionString));
            // Constructing a domain's DependencyInjection adds that domain's services to the
            // collection passed in; the object itself is not kept.
            new Domain.Material.DependencyInjection(services);
            new Domain.Order.DependencyInjection(services);
            new Domain.Message.DependencyInjection(services);
            new Domain.App.DependencyInjection(services);
            new Domain.Identity.DependencyInjection(services);
            new Domain.Basic.DependencyInjection(services);
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Runs one command in a fresh scope and answers the message of its first notification.
        /// </summary>
        private static async Task<string> Run(ICommand command)
        {
            // A new scope per command keeps the INotification read below limited to this command's
            // notifications, so an error from an earlier command cannot show up as this one's
            // result.
            using var scope = Provider.CreateScope();
            await scope.ServiceProvider.GetRequiredService<ICommandBus>().Execute(command);
            // Null when no notification was raised, which is why Assert.Null(await Run(...))
            // stands for success throughout.
            return scope.ServiceProvider.GetRequiredService<INotification>().FirstOrDefault()?.ErrorMessage;
        }

        private static async Task Sql(string sql, object code) =>
            await new DefaultDb(TestDatabase.ConnectionString).Execute(sql, new Dictionary<string, object> { ["@code"] = code });

        [Fact]
        public async Task Material_DuplicatesRefused_DeleteKeepsDeletedIds_GetMaterialAnswersJson()
        {
            // The "N" format gives 32 hex digits with no hyphens, so the first 8 make a
            // 14-character code such as "T-OTH-1a2b3c4d".
            var code = "T-OTH-" + Guid.NewGuid().ToString("N")[..8];
            try
            {
                var create = new CreateMaterialCommand { Category = 2, Group = "G", Code = code, Name = "测试物料" };
                Assert.Null(await Run(create));
                // The handler fills Id after it inserts the row.
                Assert.True(create.Id > 0);
                var again = new CreateMaterialCommand { Code = code, Name = "重复" };
                Assert.Equal("物料编码已存在", await Run(again));
                // A refused create leaves Id at 0.
                Assert.Equal(0, again.Id);
                Assert.Null(await Run(new CreateCategoryCommand { Code = code, Name = "品类" }));
                Assert.Equal("品类编码已存在", await Run(new CreateCategoryCommand { Code = code, Name = "品类" }));

                // Warehouse repeats 1; the count of 2 asserted below shows one safety row per
                // distinct warehouse.
                var safety = new CreateSafetyCommand { Material = create.Id, Warehouse = new[] { 1, 1, 2 }, LowerLimit = 1 };
                Assert.Null(await Run(safety));
                Assert.Equal("物料已设置安全库存", await Run(new CreateSafetyCommand { Material = create.Id }));
                // int.MaxValue serves as an id that no material row has.
                Assert.Equal("物料不存在", await Run(new CreateSafetyCommand { Material = int.MaxValue }));
                var db = new DefaultDb(TestDatabase.ConnectionString);
                Assert.Equal(2, (await db.From<T_GOODS_SAFETY_LIST>().Where(s => s.SAFETY_ID == safety.Id).Select()).Count());

                // The Task domain reaches GetMaterial by name: exact code, code prefix, id, none.
                using (var scope = Provider.CreateScope())
                {
                    // IDomain indexed by domain name yields a tuple whose second item maps
                    // operation names to invokers; GetMaterial takes id, code and a prefix flag.
                    var material = scope.ServiceProvider.GetRequiredService<IDomain>()["Material"].Item2["GetMaterial"];
                    var json = await material.Invoke<string>(null, code, false);
                    Assert.Contains($"\"Id\":{create.Id},\"Category\":2,\"Group\":\"G\",\"Code\":\"{code}\"", json);
                    // code[..10] is "T-OTH-" plus the first four hex digits. It finds the same
                    // material only when the prefix flag is true; with the flag false it finds
                    // none, as the next lines show.
                    Assert.Equal(json, await material.Invoke<string>(null, code[..10], true));
                    Assert.Equal(json, await material.Invoke<string>(create.Id, null, false));
                    // When nothing matches, the answer is the JSON text "null", not a null string.
                    Assert.Equal("null", await material.Invoke<string>(null, code[..10], false));
                }

                // Only the ids actually deleted come back; a deleted material is no longer found.
                var deleteSafety = new DeleteSafetyCommand { Id = new[] { safety.Id, int.MaxValue } };
                // The handler rewrites Id to the ids it actually deleted, so int.MaxValue drops
                // out.
                await Run(deleteSafety);
                Assert.Equal(new[] { safety.Id }, deleteSafety.Id);
                Assert.Empty((await db.From<T_GOODS_SAFETY_LIST>().Where(s => s.SAFETY_ID == safety.Id).Select()));
                var delete = new DeleteMaterialCommand { Id = new[] { create.Id, int.MaxValue } };
                await Run(delete);
                Assert.Equal(new[] { create.Id }, delete.Id);
                delete = new DeleteMaterialCommand { Id = new[] { create.Id } };
                // The second delete finds the material already gone, so the array comes back
                // empty.
                await Run(delete);
                Assert.Empty(delete.Id);
                using (var scope = Provider.CreateScope())
                    Assert.Equal("null", await scope.ServiceProvider.GetRequiredService<IDomain>()["Material"].Item2["GetMaterial"].Invoke<string>(create.Id, null, false));
                // Once deleted, the code may be used again.
                Assert.Null(await Run(new CreateMaterialCommand { Code = code, Name = "再建" }));
            }
            finally
            {
                // Removes the material re-created under the same code; the category row created
                // with the same code is removed on the next line.
                await Sql("DELETE FROM T_GOODS_MAIN WHERE GOODS_CODE = @code", code);
                await Sql("DELETE FROM T_GOODS_CLASS WHERE CLASS_CODE = @code", code);
            }
        }

        [Fact]
        public async Task Order_FlowNodesKeepIds_OrderNumberUnique_DeleteRefusedWhileExecuting()
        {
            var code = "T-OTH-" + Guid.NewGuid().ToString("N")[..8];
            var db = new DefaultDb(TestDatabase.ConnectionString);
            // Declared before try so that finally can use flow.Id. Node ids 1 and 2 exist only
            // inside the command, and the path refers to those ids.
            var flow = new CreateFlowCommand
            {
                Name = code,
                Nodes = new[] { new FlowNode { Id = 1, Name = "新建", Type = "start" }, new FlowNode { Id = 2, Name = "完成", Detail = new Dictionary<int, string[][]> { [1] = new[] { new[] { "finish" } } } } },
                Paths = new[] { new FlowPath { Source = 1, Target = 2, Anchors = new[] { "a" } } },
            };
            var type = new CreateTypeCommand { Code = code, Name = "类型", No = new[] { "OUT" } };
            try
            {
                Assert.Null(await Run(type));
                Assert.Equal("类型编码已存在", await Run(new CreateTypeCommand { Code = code, Name = "类型" }));
                Assert.Null(await Run(flow));
                var nodes = (await db.From<T_PLAN_FLOW_NODE>().Where(n => n.FLOW_ID == flow.Id).OrderBy(n => n.NODE_ID).Select()).ToArray();
                var path = await db.From<T_PLAN_FLOW_PATH>().Where(p => p.FLOW_ID == flow.Id).Single();
                // The handler maps the command's node ids to the stored NODE_IDs, so the path
                // links the two inserted rows.
                Assert.Equal((nodes[0].NODE_ID, nodes[1].NODE_ID), (path.PATH_SOURCE.Value, path.PATH_TARGET.Value));
                // The Detail dictionary is stored as JSON, with its int key written as a string.
                Assert.Equal("{\"1\":[[\"finish\"]]}", nodes[1].NODE_DETAIL);

                // Changing the flow keeps the node that is named again and drops the other.
                var modify = new ModifyFlowCommand { Id = flow.Id, Name = code, Nodes = new[] { new FlowNode { Id = nodes[1].NODE_ID, Name = "结束" }, new FlowNode { Id = 7, Name = "新" } }, Paths = new[] { new FlowPath { Source = 7, Target = nodes[1].NODE_ID } } };
                // The node whose stored id is passed again is kept and renamed. Id 7 matches no
                // stored node, so a new row is inserted, and the path's source 7 resolves to that
                // new row.
                Assert.Null(await Run(modify));
                var after = (await db.From<T_PLAN_FLOW_NODE>().Where(n => n.FLOW_ID == flow.Id).OrderBy(n => n.NODE_ID).Select()).ToArray();
                // Ordered by NODE_ID: the kept node is first and the new one second; nodes[0] has
                // been dropped.
                Assert.Equal(new[] { nodes[1].NODE_ID, after[1].NODE_ID }, after.Select(n => n.NODE_ID));
                Assert.Equal("结束", after[0].NODE_NAME);
                path = await db.From<T_PLAN_FLOW_PATH>().Where(p => p.FLOW_ID == flow.Id).Single();
                Assert.Equal((after[1].NODE_ID, after[0].NODE_ID), (path.PATH_SOURCE.Value, path.PATH_TARGET.Value));

                // With no node given the order stands at the flow's first node; a foreign node is refused.
                var order = new CreateOrderCommand { Type = type.Id, Flow = flow.Id, No = code, Lines = new[] { new OrderLine { Material = 1, Quantity = 5, Executing = 2, Batch = "B1" } } };
                Assert.Null(await Run(order));
                // No Node was given, so the order stands at the flow's first node, which after the
                // modify is the kept node.
                Assert.Equal(after[0].NODE_ID, (await db.From<T_PLAN_MAIN>().Where(p => p.PLAN_ID == order.Id).Single()).PLAN_NODE);
                Assert.Equal("B1", (await db.From<V_PLAN_LIST>().Where(l => l.PLAN_ID == order.Id).Single()).GOODS_BATCH_NO);
                // The order number is refused as a duplicate even though this command has no
                // lines.
                Assert.Equal("单号已存在", await Run(new CreateOrderCommand { Type = type.Id, Flow = flow.Id, No = code }));
                // The suffix "X" lets the number check pass, so the node check is reached.
                // nodes[0] was dropped by the modify and no longer belongs to the flow.
                Assert.Equal("节点不属于流程", await Run(new CreateOrderCommand { Type = type.Id, Flow = flow.Id, No = code + "X", Node = nodes[0].NODE_ID }));

                // The line created with Executing = 2 blocks a plain delete; State = true deletes
                // anyway and removes the lines too.
                Assert.Equal("任务有作业中的明细", await Run(new DeleteOrderCommand { Id = order.Id }));
                Assert.Null(await Run(new DeleteOrderCommand { Id = order.Id, State = true }));
                Assert.Null(await db.From<T_PLAN_LIST>().Where(l => l.PLAN_ID == order.Id).Single());
                Assert.Equal("任务不存在", await Run(new DeleteOrderCommand { Id = order.Id, State = true }));
                Assert.Null(await Run(new DeleteTypeCommand { Id = type.Id }));
                Assert.Equal("类型不存在", await Run(new DeleteTypeCommand { Id = type.Id }));
            }
            finally
            {
                // The LIKE prefix also matches code + "X", in case that order was created.
                await Sql("DELETE FROM T_PLAN_MAIN WHERE PLAN_CODE LIKE CONCAT(@code, '%')", code);
                await Sql("DELETE FROM T_PLAN_TYPE WHERE TYPE_CODE = @code", code);
                // flow.Id is bound under the @code name used by Sql.
                await Sql("DELETE FROM T_PLAN_FLOW_NODE WHERE FLOW_ID = @code", flow.Id);
                await Sql("DELETE FROM T_PLAN_FLOW_PATH WHERE FLOW_ID = @code", flow.Id);
                await Sql("DELETE FROM T_PLAN_FLOW WHERE FLOW_ID = @code", flow.Id);
            }
        }

        [Fact]
        public async Task Message_NoTargetRefused_MarkAndDeleteKeepOnlyChangedIds()
        {
            var subject = "T-OTH-" + Guid.NewGuid().ToString("N")[..8];
            // Declared before try so that finally can use send.Id. The empty Targets array is
            // refused first, then the same command is reused with targets.
            var send = new SendMessageCommand { Subject = subject, Content = "内容", Source = 1, Targets = Array.Empty<int>() };
            try
            {
                Assert.Contains("接收用户", await Run(send));
                // Target 2 is repeated, yet only two message rows result, one per distinct user.
                send.Targets = new[] { 1, 2, 2 };
                Assert.Null(await Run(send));
                Assert.Equal(2, (await new DefaultDb(TestDatabase.ConnectionString).From<V_SYS_MESSAGE>().Where(m => m.MESSAGE_ID == send.Id).Select()).Count());

                var mark = new MarkMessageCommand { UserId = 1, MessageId = new[] { send.Id, int.MaxValue }, Flag = true };
                await Run(mark);
                // Mark rewrites MessageId to the ids it changed; marking again with the same flag
                // changes nothing and leaves it empty.
                Assert.Equal(new[] { send.Id }, mark.MessageId);
                mark = new MarkMessageCommand { UserId = 1, MessageId = new[] { send.Id }, Flag = true };
                await Run(mark);
                Assert.Empty(mark.MessageId);

                var delete = new DeleteMessageCommand { UserId = 1, MessageId = new[] { send.Id } };
                // Deletes only user 1's copy; user 2's copy stays, still unread.
                await Run(delete);
                Assert.Equal(new[] { send.Id }, delete.MessageId);
                delete = new DeleteMessageCommand { UserId = 1, MessageId = new[] { send.Id } };
                await Run(delete);
                Assert.Empty(delete.MessageId);
                var left = await new DefaultDb(TestDatabase.ConnectionString).From<V_SYS_MESSAGE>().Where(m => m.MESSAGE_ID == send.Id).Single();
                Assert.Equal((2, false), (left.USER_ID, left.READ_FLAG.Value));

                // A connection id registered twice is one connection; disconnecting removes it.
                await Run(new ConnectCommand { Token = "a", Id = subject });
                // Connecting again with the same Id replaces the token, so a single row with token
                // "b" remains.
                await Run(new ConnectCommand { Token = "b", Id = subject });
                var connection = new DefaultDb(TestDatabase.ConnectionString).From<T_SYS_CONNECTION>().Where(c => c.CONNECTION_ID == subject);
                Assert.Equal("b", Assert.Single(await connection.Select()).CONNECTION_TOKEN);
                await Run(new DisconnectCommand { Token = "b", Id = subject });
                Assert.Empty(await connection.Select());
            }
            finally
            {
                // List rows are removed by message id before the message itself is removed by
                // subject.
                await Sql("DELETE FROM T_SYS_MESSAGE_LIST WHERE MESSAGE_ID = @code", send.Id);
                await Sql("DELETE FROM T_SYS_MESSAGE WHERE MESSAGE_SUBJECT = @code", subject);
            }
        }

        [Fact]
        public async Task Identity_WrongPasswordRefused_BasicDuplicatesRefused()
        {
            var code = "T-OTH-" + Guid.NewGuid().ToString("N")[..8];
            var user = new CreateUserCommand { Name = "测试", Account = code, Password = "p1", Role = new[] { 1 } };
            try
            {
                Assert.Null(await Run(user));
                Assert.Equal("账号已存在", await Run(new CreateUserCommand { Name = "测试", Account = code, Password = "p" }));

                // A login refused for a wrong password also leaves the account unchanged for the
                // next checks.
                Assert.Equal("账号或密码错误", await Run(new LoginCommand { Account = code, Password = "wrong" }));
                Assert.Equal("原密码错误", await Run(new ModifyPasswordCommand { Id = user.Id, Current = "wrong", Replacement = "p2" }));
                // ModifyPassword checks Current against the stored password; InitializePassword
                // below sets a new one without it.
                Assert.Null(await Run(new ModifyPasswordCommand { Id = user.Id, Current = "p1", Replacement = "p2" }));
                var login = new LoginCommand { Account = code, Password = "p2" };
                Assert.Null(await Run(login));
                // A successful login fills Id with the user's id.
                Assert.Equal(user.Id, login.Id);
                Assert.Null(await Run(new InitializePasswordCommand { Id = user.Id, Replacement = "p3" }));
                Assert.Null(await Run(new LoginCommand { Account = code, Password = "p3" }));

                var role = new CreateRoleCommand { Name = code };
                Assert.Null(await Run(role));
                Assert.Equal("角色名称已存在", await Run(new CreateRoleCommand { Name = code }));
                // The role list replaces the earlier one, so only the new role is left on the
                // user.
                Assert.Null(await Run(new ModifyUserCommand { Id = user.Id, Name = "改", Account = code, Role = new[] { role.Id } }));
                var roles = await new DefaultDb(TestDatabase.ConnectionString).From<T_SYS_USER_ROLE>().Where(r => r.USER_ID == user.Id).Select();
                Assert.Equal(role.Id, Assert.Single(roles).ROLE_ID);

                // A new dictionary is made from its code; a code used twice in it is refused.
                var item = new CreateItemCommand { ItemCode = code, ItemName = "字典", Code = "1", Name = "一" };
                // Creates the dictionary from ItemCode together with its first entry, and fills
                // ItemListId.
                Assert.Null(await Run(item));
                Assert.Equal("字典项编码已存在", await Run(new CreateItemCommand { ItemCode = code, Code = "1", Name = "一" }));
                Assert.Equal("一", (await new DefaultDb(TestDatabase.ConnectionString).From<V_SYS_ITEM_LIST>().Where(i => i.ITEM_LIST_ID == item.ItemListId).Single()).ITEM_LIST_NAME);
            }
            finally
            {
                // User-role rows go before the user, and dictionary entries go through the join
                // before the dictionary row.
                await Sql("DELETE FROM T_SYS_USER_ROLE WHERE USER_ID = @code", user.Id);
                await Sql("DELETE FROM T_SYS_USER WHERE USER_ACCOUNT = @code", code);
                await Sql("DELETE FROM T_SYS_ROLE WHERE ROLE_NAME = @code", code);
                await Sql("DELETE l FROM T_SYS_ITEM_LIST l JOIN T_SYS_ITEM i ON i.ITEM_ID = l.ITEM_ID WHERE i.ITEM_CODE = @code", code);
                await Sql("DELETE FROM T_SYS_ITEM WHERE ITEM_CODE = @code", code);
            }
        }

        [Fact]
        public async Task App_LoadersFillParametersAndEnabledBlacklist()
        {
            // One value serves as a blacklist address, its "-off" variant and a parameter code.
            var address = "T-OTH-" + Guid.NewGuid().ToString("N")[..8];
            var db = new DefaultDb(TestDatabase.ConnectionString);
            try
            {
                await db.Insert(new T_SYS_BLACKLIST { BLACKLIST_ADDRESS = address, BLACKLIST_FLAG = true });
                await db.Insert(new T_SYS_BLACKLIST { BLACKLIST_ADDRESS = address + "-off", BLACKLIST_FLAG = false });
                await db.Insert(new T_SYS_PARAM { PARAM_CODE = address, PARAM_VALUE = "v" });
                // The loaders copy the tables into the static Parameters, which is shared by the
                // whole process.
                Assert.Null(await Run(new Domain.App.Commands.LoadParamCommand()));
                Assert.Null(await Run(new Domain.App.Commands.LoadBlacklistCommand()));
                Assert.Equal("v", Parameters.Values[address]);
                Assert.True(Parameters.Blacklist.ContainsKey(address));
                // An address whose flag is false is not loaded into Blacklist.
                Assert.False(Parameters.Blacklist.ContainsKey(address + "-off"));
            }
            finally
            {
                // The LIKE prefix also removes the "-off" row.
                await Sql("DELETE FROM T_SYS_BLACKLIST WHERE BLACKLIST_ADDRESS LIKE CONCAT(@code, '%')", address);
                await Sql("DELETE FROM T_SYS_PARAM WHERE PARAM_CODE = @code", address);
                // Reloading after the delete clears the test values from the static Parameters, so
                // later tests do not see them.
                await Run(new Domain.App.Commands.LoadParamCommand());
                await Run(new Domain.App.Commands.LoadBlacklistCommand());
            }
        }
    }
}
