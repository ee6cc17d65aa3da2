/*
 * Serves plan-order queries: enabled order types, a fixed list of action names, enabled flows with
 * their nodes and paths, paged orders with their allowed actions, and plan lines. Counts and lists
 * share GetOrderSchema or GetLineSchema, so totals match the filtered pages. GetOrderList first
 * loads flow nodes and decodes each node's JSON detail to find the actions an order may take.
 */
using AutoMapper;
using Mirodor.Application.Query.Interfaces;
using Mirodor.Application.Query.ViewModels;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Mirodor.Infrastructure.Soap.Drameza;
using Mirodor.Infrastructure.Utilities;

namespace Mirodor.Application.Query.Implements;

public sealed class OrderService : IOrderService
{
  private readonly IMapper _mapper;
  private readonly IDefaultDb _database;
  private readonly WmsAPIService _wmsService;

  public OrderService(IMapper mapper, WmsAPIService wmsService, IDefaultDb database)
  {
    _mapper = mapper;
    _database = database;
    _wmsService = wmsService;
  }

  public async Task<IEnumerable<Ordtyp>> GetTypeList() => _mapper.Map<IEnumerable<Ordtyp>>(
    await _database
      .From<T_PLAN_TYPE>()
      .Where(t => t.TYPE_FLAG == true)
      .Select()
  );

  /// <summary>
  /// The list is fixed in code; nothing is read from the database.
  /// </summary>
  public async Task<IEnumerable<string>> GetActionList() => await System.Threading.Tasks.Task.FromResult(new[] { "edit", "goto", "cancel", "finish", "inbound", "outbound" });

  public async Task<IEnumerable<Flow>> GetFlowList()
  {
    // All nodes and paths are loaded once and grouped in memory by FLOW_ID, so each flow takes its
    // lists from a dictionary instead of running a query per flow.
    var nodes = (await _database
      .From<T_PLAN_FLOW_NODE>()
      .Select())
      .GroupBy(n => n.FLOW_ID)
      .ToDictionary(g => g.Key, g => _mapper.Map<IEnumerable<Flow.Node>>(g));
    var paths = (await _database
      .From<T_PLAN_FLOW_PATH>()
      .Select())
      .GroupBy(p => p.FLOW_ID)
      .ToDictionary(g => g.Key, g => _mapper.Map<IEnumerable<Flow.Path>>(g));
    return _mapper
      .Map<IEnumerable<Flow>>(await _database
        .From<T_PLAN_FLOW>()
        .Where(f => f.FLOW_FLAG == true)
        .Select()
      )
      .Select(f =>
      {
        // A flow with no nodes or paths gets an empty array rather than null.
        f.Nodes = nodes.ContainsKey(f.Id) ? nodes[f.Id] : Array.Empty<Flow.Node>();
        f.Paths = paths.ContainsKey(f.Id) ? paths[f.Id] : Array.Empty<Flow.Path>();
        return f;
      });
  }

  public async Task<int> GetOrderCount(
    int? type,
    int? flow,
    int? node,
    string no,
    string creater,
    DateTime? createFrom,
    DateTime? createTo
  ) => (await GetOrderSchema(type, flow, node, no, creater, createFrom, createTo)
    .Single(p => new
    {
      Count = Function.Count(p.PLAN_ID)
    })).Count;

  public async Task<IEnumerable<Order>> GetOrderList(
    int? type,
    int? flow,
    int? node,
    string no,
    string creater,
    DateTime? createFrom,
    DateTime? createTo,
    string sort,
    int? offset,
    int? limit)
  {
    // When a flow is given, only that flow's nodes are loaded.
    var schema = _database.From<T_PLAN_FLOW_NODE>();
    if (flow.HasValue)
    {
      schema = schema.Where(n => n.FLOW_ID == flow.Value);
    }
    // NODE_DETAIL is parsed as a map from plan type to an array of string arrays. NODE_ID must be
    // unique among the loaded rows, or ToDictionary throws.
    var action = (await schema.Select())
      .ToDictionary(i => i.NODE_ID, i => JsonHelper.Deserialize<IDictionary<int, string[][]>>(i.NODE_DETAIL));
    return (await GetOrderSchema(type, flow, node, no, creater, createFrom, createTo)
      .Sort<T_PLAN_MAIN, Order>(sort, _mapper)
      .Page(offset, limit)
      .Select()
    ).Select(i =>
    {
      var order = _mapper.Map<Order>(i);
      // Actions are chosen first by the order's node and then by its type: PLAN_NODE 3 with
      // PLAN_TYPE 1 reads the entry under key 1 in node 3's detail. A node or type that is absent
      // from these maps throws KeyNotFoundException.
      order.Action = action[i.PLAN_NODE][i.PLAN_TYPE];
      return order;
    });
  }

  private ISchema<T_PLAN_MAIN> GetOrderSchema(
    int? type,
    int? flow,
    int? node,
    string no,
    string creater,
    DateTime? createFrom,
    DateTime? createTo)
  {
    var schema = _database.From<T_PLAN_MAIN>();
    if (type.HasValue)
    {
      schema = schema.Where(p => p.PLAN_TYPE == type.Value);
    }
    if (flow.HasValue)
    {
      schema = schema.Where(p => p.PLAN_FLOW == flow.Value);
    }
    if (node.HasValue)
    {
      schema = schema.Where(p => p.PLAN_NODE == node.Value);
    }
    if (no is not null)
    {
      schema = schema.Where(p => p.PLAN_CODE.Contains(no));
    }
    if (creater is not null)
    {
      schema = schema.Where(p => p.PLAN_CREATER.Contains(creater));
    }
    if (createFrom.HasValue)
    {
      schema = schema.Where(p => p.PLAN_CREATE_TIME >= createFrom.Value);
    }
    if (createTo.HasValue)
    {
      // createTo is widened by one day so that orders created during that day are included.
      schema = schema.Where(p => p.PLAN_CREATE_TIME <= createTo.Value.AddDays(1));
    }
    return schema;
  }

  public async Task<int> GetLineCount(int? id) => (await GetLineSchema(id)
    .Single(p => new
    {
      Count = Function.Count(p.PLAN_LIST_ID)
    })).Count;

  public async Task<IEnumerable<Order>> GetLineList(int? id, string sort, int? offset, int? limit) => _mapper.Map<IEnumerable<Order>>(
    await GetLineSchema(id)
      .Sort<V_PLAN_LIST, Order>(sort, _mapper)
      .Page(offset, limit)
      .Select()
  );

  private ISchema<V_PLAN_LIST> GetLineSchema(int? id)
  {
    // With no id, every plan line is counted and listed.
    var schema = _database.From<V_PLAN_LIST>();
    if (id.HasValue)
    {
      schema = schema.Where(p => p.PLAN_ID == id.Value);
    }
    return schema;
  }
}
