/*
 * Kinds of task, numbered by declaration order from Infeed as 0.
 */
namespace Mirodor.Domain.Task.Enums;

public enum TaskType
{
    Infeed,
    Outfeed,
    Transfer,
    Bypass,
    ApplyOut,
    PalletOut,
    Report,
}
