using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Wcs.Commands;
using Orleans;
using Orleans.Concurrency;
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// wms-wcs接口交互
    /// </summary>
    public interface IWcsGrain : IGrainWithGuidKey
    {
        /// <summary>
        /// 出站口任务分配请求
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        Task<(AcceptInputCommand, Failure)> AcceptInput(AcceptInputCommand command);

        /// <summary>
        /// 同步出库输送机信号
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        Task<Failure> SyncOutput(SyncOutputCommand command);

        /// <summary>
        /// 同步站台状态
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        Task<Failure> SyncStation(SyncStationCommand command);
    }
}
