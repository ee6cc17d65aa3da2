using Mirodor.Domain.Wcs.Models;

namespace Mirodor.Domain.Wcs.Commands
{
    /// <summary>
    /// 扫描状态变化未同步的WCS指令
    /// </summary>
    public class ScanOutputsCommand : CommandValidator<ScanOutputsCommand>, ICommand
    {
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Nothing to check: the command only carries its result.
        }

        /// <summary>
        /// 未同步的指令，empty (never null) when there is none
        /// </summary>
        [Output]
        public IEnumerable<OutputModel> UnsyncedOutputs { get; private set; } = Array.Empty<OutputModel>();
    }
}
