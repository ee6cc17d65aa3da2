/*
 * States of a storage cell; transfers accept only Enabled cells.
 */
namespace Mirodor.Domain.Task.Enums;

public enum CellState
{
    Enabled,
    Selected,
    Disabled
}
