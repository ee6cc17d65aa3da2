using System.Threading.Tasks;
using Orleans;
using Mirodor.Domain.Task.Commands;
using Mirodor.Application.Command.ViewModels;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// 任务 Grain
    /// </summary>
    interface ITaskGrain : IGrainWithGuidKey
    {
        /// <summary>
        /// 入库
        /// </summary>
        /// <param name="command">入库命令</param>
        /// <returns></returns>
        Task<(int, Failure)> Infeed(InfeedCommand command);

        /// <summary>
        /// 出库
        /// </summary>
        /// <param name="command">出库命令</param>
        /// <returns></returns>
        Task<(int, Failure)> Outfeed(OutfeedCommand command);

        /// <summary>
        /// 移库
        /// </summary>
        /// <param name="command">移库命令</param>
        /// <returns></returns>
        Task<(int, Failure)> Transfer(TransferCommand command);

        /// <summary>
        /// 直达
        /// </summary>
        /// <param name="command">直达指令</param>
        /// <returns></returns>
        Task<(int, Failure)> Bypass(BypassCommand command);

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="command">执行命令</param>
        /// <returns></returns>
        Task<Failure> Execute(ExecuteCommand command);

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="command">取消命令</param>
        /// <returns></returns>
        Task<Failure> Cancel(CancelCommand command);

        /// <summary>
        /// 完成
        /// </summary>
        /// <param name="command">完成命令</param>
        /// <returns></returns>
        Task<Failure> Complete(CompleteCommand command);

        /// <summary>
        /// 阻断
        /// </summary>
        /// <param name="command">阻断命令</param>
        /// <returns></returns>
        Task<Failure> Block(BlockCommand command);

        /// <summary>
        /// 申请出库
        /// </summary>
        /// <param name="command">申请出库命令</param>
        /// <returns></returns>
        Task<(int, Failure)> ApplyOut(ApplyOutCommand command);

        Task<(int, Failure)> PalletOut(PalletOutCommand command);

        /// <summary>
        /// AGV 申请出库
        /// </summary>
        /// <param name="command">AGV 申请出库命令</param>
        /// <returns></returns>
        Task<(string, Failure)> PreApplyOut(PreApplyOutCommand command);

        Task<Failure> ReuploadHiWMS(ReuploadTaskCommand command);

        Task<Failure> SetRollTask(SetRollTaskCommand command);

        Task<Failure> SetTaskState(SetTaskStateCommand command);

        Task<Failure> CallDelete(CallDeleteCommand command);

        Task<Failure> SetPriority(SetPriorityCommand command);

        Task<Failure> CancelAgvApplyOut(CancelAgvApplyOutCommand command);

        Task<Failure> AutoPalletOut(AutoPalletOutCommand command);
    }
}
