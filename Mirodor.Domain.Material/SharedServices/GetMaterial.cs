using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Newtonsoft.Json;

namespace Mirodor.Domain.Material.SharedServices;

/// <summary>
/// Finds one enabled material for another domain and answers it as JSON (Id, Category, Group,
/// Code, Name), or the JSON text "null" when there is none.
/// </summary>
public sealed class GetMaterial
{
    private readonly IDefaultDb _database;

    public GetMaterial(IDefaultDb database)
    {
        _database = database;
    }

    /// <summary>
    /// 取得物料：goodsid 有值时按标识；否则按编码，bLike 为真时按编码前缀
    /// </summary>
    public async Task<string> Handler(int? goodsid, string likecode, bool bLike)
    {
        var schema = _database.From<T_GOODS_MAIN>().Where(g => g.GOODS_FLAG == true);

        if (goodsid.HasValue) schema = schema.Where(g => g.GOODS_ID == goodsid.Value);
        else if (bLike) schema = schema.Where(g => g.GOODS_CODE.StartsWith(likecode));
        else schema = schema.Where(g => g.GOODS_CODE == likecode);

        var goods = await schema.OrderBy(g => g.GOODS_ID).Single();

        return JsonConvert.SerializeObject(goods == null ? null : new
        {
            Id = goods.GOODS_ID,
            Category = goods.CLASS_ID,
            Group = goods.TYPE_ID,
            Code = goods.GOODS_CODE,
            Name = goods.GOODS_NAME,
        });
    }
}
