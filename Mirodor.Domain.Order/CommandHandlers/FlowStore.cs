using Mirodor.Domain.Order.Models;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Newtonsoft.Json;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// Writes the nodes and paths of one flow. A node whose Id is already a node of that flow is
    /// updated, any other node is added with a new id, and the flow's nodes left out are removed.
    /// Paths are written anew, their Source and Target turned into the ids the nodes were stored
    /// under, so the client may number new nodes as it likes.
    /// </summary>
    internal static class FlowStore
    {
        public static async Task Save(IDefaultDb database, int flow, IEnumerable<FlowNode> nodes, IEnumerable<FlowPath> paths)
        {
            var existing = (await database.From<T_PLAN_FLOW_NODE>().Where(n => n.FLOW_ID == flow).Select()).Select(n => n.NODE_ID).ToHashSet();
            var ids = new Dictionary<int, int>();

            foreach (var node in nodes ?? Enumerable.Empty<FlowNode>())
            {
                var entity = new T_PLAN_FLOW_NODE
                {
                    FLOW_ID = flow,
                    NODE_NAME = node.Name,
                    NODE_TYPE = node.Type,
                    NODE_ENTER = node.Enter,
                    NODE_ALIVE = node.Alive,
                    NODE_DETAIL = node.Detail == null ? null : JsonConvert.SerializeObject(node.Detail),
                    NODE_DESIGN = JsonConvert.SerializeObject(new { node.Design.X, node.Design.Y }),
                };
                if (existing.Contains(node.Id))
                {
                    await database.From<T_PLAN_FLOW_NODE>().Where(n => n.NODE_ID == node.Id).Update(n => new T_PLAN_FLOW_NODE
                    {
                        NODE_NAME = entity.NODE_NAME,
                        NODE_TYPE = entity.NODE_TYPE,
                        NODE_ENTER = entity.NODE_ENTER,
                        NODE_ALIVE = entity.NODE_ALIVE,
                        NODE_DETAIL = entity.NODE_DETAIL,
                        NODE_DESIGN = entity.NODE_DESIGN,
                    });
                    ids[node.Id] = node.Id;
                }
                else
                {
                    ids[node.Id] = (int)await database.Insert(entity);
                }
            }

            var removed = existing.Where(id => !ids.ContainsValue(id)).ToArray();
            if (removed.Any()) await database.From<T_PLAN_FLOW_NODE>().Where(n => removed.Contains(n.NODE_ID)).Delete();

            await database.From<T_PLAN_FLOW_PATH>().Where(p => p.FLOW_ID == flow).Delete();
            foreach (var path in paths ?? Enumerable.Empty<FlowPath>())
            {
                await database.Insert(new T_PLAN_FLOW_PATH
                {
                    FLOW_ID = flow,
                    PATH_SOURCE = ids.TryGetValue(path.Source, out var source) ? source : path.Source,
                    PATH_TARGET = ids.TryGetValue(path.Target, out var target) ? target : path.Target,
                    PATH_ANCHORS = path.Anchors == null ? null : JsonConvert.SerializeObject(path.Anchors),
                    PATH_LABEL = path.Label,
                });
            }
        }
    }
}
