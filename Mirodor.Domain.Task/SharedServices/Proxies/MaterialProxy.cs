/*
 * Calls the GetMaterial operation of the Material domain through IDomain and returns its string
 * result, which ApplyOut parses as JSON.
 */
using Mirodor.Domain.Task;
namespace Mirodor.Domain.Task.SharedServices.Proxies;

public sealed class MaterialProxy
{
    private readonly IDomain _domain;

    public MaterialProxy(IDomain domain)
    {
        _domain = domain;
    }
    public Task<string> GetMaterial(int? goodsid, string likecode, bool bLike) => _domain["Material"].Item2["GetMaterial"].Invoke<string>(goodsid, likecode, bLike);
}
