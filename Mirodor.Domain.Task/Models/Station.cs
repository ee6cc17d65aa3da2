/*
 * Station record with in and out permission flags, accepted spec and pallet types; ApplyOut uses
 * its first pallet type, InfeedStrategy_Simple its Device.
 */
namespace Mirodor.Domain.Task.Models;

public class Station
{
    public int Id { get; set; }

    public int Warehouse { get; set; }

    public int Area { get; set; }

    public string Name { get; set; }

    public string Device { get; set; }

    public bool AllowIn { get; set; }

    public bool AllowOut { get; set; }

    public Spec Spec { get; set; }

    public IEnumerable<string> Pallet { get; set; }

    public string Group { get; set; }
}
