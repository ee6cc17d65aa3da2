/*
 * Contract for order queries. It starts with lookup lists of order types, action names and flows.
 * It then pairs count and list methods for orders and for order lines. GetOrderList and
 * GetLineList take their count method's filters plus sort, offset and limit; lines are selected by
 * an optional id.
 */
using Mirodor.Application.Query.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Query.Interfaces
{
    public interface IOrderService
    {
        Task<IEnumerable<Ordtyp>> GetTypeList();

        Task<IEnumerable<string>> GetActionList();

        Task<IEnumerable<Flow>> GetFlowList();

        Task<Int32> GetOrderCount(Int32? type, Int32? flow, Int32? node, String no, String creater, DateTime? createFrom, DateTime? createTo);

        Task<IEnumerable<Order>> GetOrderList(Int32? type, Int32? flow, Int32? node, String no, String creater, DateTime? createFrom, DateTime? createTo, String sort, Int32? offset, Int32? limit);

        Task<Int32> GetLineCount(Int32? id);

        Task<IEnumerable<Order>> GetLineList(Int32? id, String sort, Int32? offset, Int32? limit);
    }
}
