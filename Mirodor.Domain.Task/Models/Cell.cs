/*
 * Storage location record holding its warehouse, area, laneway, grid position (row, column, tier,
 * deep), the spec and pallet types it accepts, its state and an empty flag; the strategies read
 * Laneway, Deep, Row, Column and Spec.
 */
using Mirodor.Domain.Task.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Domain.Task.Models;

public class Cell
{
    public int Id { get; set; }

    public int Warehouse { get; set; }

    public int Area { get; set; }

    public string Name { get; set; }

    public string Device { get; set; }

    public int Laneway { get; set; }

    public Spec Spec { get; set; }

    public IEnumerable<string> Pallet { get; set; }

    public int Row { get; set; }

    public int Column { get; set; }

    public int Tier { get; set; }

    public int Deep { get; set; }

    public CellState State { get; set; }

    public bool IsEmpty { get; set; }
}
