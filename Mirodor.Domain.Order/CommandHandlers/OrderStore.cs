using Mirodor.Domain.Order.Models;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Order.CommandHandlers
{
    /// <summary>
    /// What creating and changing an order share: the node it stands at, and its lines.
    /// </summary>
    internal static class OrderStore
    {
        /// <summary>
        /// The node of the flow the order stands at: the given one if it belongs to the flow, the
        /// flow's first node when none is given (0), otherwise null.
        /// </summary>
        public static async Task<int?> Node(IDefaultDb database, int flow, int node)
        {
            var nodes = (await database.From<T_PLAN_FLOW_NODE>().Where(n => n.FLOW_ID == flow).OrderBy(n => n.NODE_ID).Select()).Select(n => n.NODE_ID).ToArray();
            if (node == 0) return nodes.Any() ? nodes.First() : null;
            return nodes.Contains(node) ? node : null;
        }

        /// <summary>
        /// Replaces the lines of the order, each with its material properties.
        /// </summary>
        public static async Task Lines(IDefaultDb database, int plan, IEnumerable<OrderLine> lines)
        {
            await database.From<T_PLAN_LIST>().Where(l => l.PLAN_ID == plan).Delete();
            foreach (var line in lines ?? Enumerable.Empty<OrderLine>())
            {
                await database.Insert(new T_PLAN_LIST
                {
                    PLAN_ID = plan,
                    GOODS_ID = line.Material,
                    PLAN_LIST_QUANTITY = line.Quantity,
                    PLAN_LIST_EXECUTING = line.Executing,
                    PLAN_LIST_FINISHED = line.Finished,
                    STORAGE_ID = line.Stock,
                    GOODS_BATCH_NO = line.Batch,
                    GOODS_QC_STATE = line.QualityState,
                    GOODS_BILL_NO = line.Bill,
                    GOODS_SUPPLIER = line.Supplier,
                    WORKORDER_NO = line.WorkorderNo,
                    GOODS_MFG = line.ManufacturingDate,
                    POST_USER = line.Postuser,
                });
            }
        }
    }
}
