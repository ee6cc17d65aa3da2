using Mirodor.Domain.Wcs.Models;

namespace Mirodor.Domain.Wcs.Commands
{
    /// <summary>
    /// 扫描状态变化未同步的站台
    /// </summary>
    public class ScanStationCommand : CommandValidator<ScanStationCommand>, ICommand
    {
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Nothing to check: the command only carries its result.
        }

        /// <summary>
        /// 未同步的站台，empty (never null) when there is none
        /// </summary>
        [Output]
        public IEnumerable<StationModel> UnsyncedStationModels { get; private set; } = Array.Empty<StationModel>();
    }
}
