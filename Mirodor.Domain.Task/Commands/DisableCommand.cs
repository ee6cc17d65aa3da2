/*
 * Asks to disable a set of cells in one warehouse, with an optional CellTag; States is marked as
 * output and has a private setter, so callers only read it.
 */
using System.Collections.Generic;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 禁用命令
    /// </summary>
    public class DisableCommand : CommandValidator<DisableCommand>, ICommand
    {
        /// <summary>
        /// 仓库
        /// </summary>
        public int Warehouse { get; set; }

        /// <summary>
        /// 货位集合
        /// </summary>
        public IEnumerable<string> Cells { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Warehouse is an int, so this rule applies to a value type, not to a null reference.
            RuleFor(r => r.Warehouse, "仓库")
                .NotEmpty();
            // Cells must be non-empty; CellTag carries no rule and may be left unset.
            RuleFor(r => r.Cells, "货位")
                .NotEmpty();
        }

        /// <summary>
        /// 
        /// </summary>
        [Output]
        public IEnumerable<bool?> States { get; private set; }
        /// <summary>
        /// 禁用标识
        /// </summary>
        public string CellTag { get; set; }
    }
}
