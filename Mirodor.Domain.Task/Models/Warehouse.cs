/*
 * Plain record of a warehouse: numeric key, code and display name.
 */
namespace Mirodor.Domain.Task.Models;

/// <summary>
/// 库房
/// </summary>
public class Warehouse
{
    public int Id { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }
}
