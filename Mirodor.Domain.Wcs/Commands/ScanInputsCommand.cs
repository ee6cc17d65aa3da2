using Mirodor.Domain.Wcs.Models;

namespace Mirodor.Domain.Wcs.Commands
{
    /// <summary>
    /// 扫描WCS申请
    /// </summary>
    public class ScanInputsCommand : CommandValidator<ScanInputsCommand>, ICommand
    {
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Nothing to check: the command only carries its result.
        }

        /// <summary>
        /// 待处理的申请，empty (never null) when there is none
        /// </summary>
        [Output]
        public IEnumerable<InputModel> Inputs { get; private set; } = Array.Empty<InputModel>();
    }
}
