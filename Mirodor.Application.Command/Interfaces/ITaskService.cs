using System.Threading.Tasks;
using System.Collections.Generic;
using Mirodor.Application.Command.ViewModels;
using Task = Mirodor.Application.Command.ViewModels.Task;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// 任务服务接口
    /// </summary>
    public interface ITaskService
    {
        /// <summary>
        /// 入库
        /// </summary>
        /// <param name="task">任务</param>
        /// <returns></returns>
        Task<(int Id, Failure Failure)> Infeed(Task task);

        /// <summary>
        /// 出库
        /// </summary>
        /// <param name="task">任务</param>
        /// <returns></returns>
        Task<(int Id, Failure Failure)> Outfeed(Task task);

        /// <summary>
        /// 移库
        /// </summary>
        /// <param name="task">任务</param>
        /// <returns></returns>
        Task<(int Id, Failure Failure)> Transfer(Task task);

        /// <summary>
        /// 直达
        /// </summary>
        /// <param name="task">直达指令</param>
        /// <returns></returns>
        Task<(int Id, Failure Failure)> Bypass(Task task);

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns></returns>
        Task<Failure> Execute(int id);

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns></returns>
        Task<Failure> Cancel(int id);

        /// <summary>
        /// 完成
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns></returns>
        Task<Failure> Complete(int id);

        /// <summary>
        /// 阻断
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns></returns>
        Task<Failure> Block(int id, string message);

        /// <summary>
        /// 禁用库位
        /// </summary>
        /// <param name="warehouse">仓库</param>
        /// <param name="cells">库位码集合</param>
        /// <param name="celltag">库位类型</param>
        /// <returns></returns>
        Task<(IEnumerable<bool?> States, Failure Failure)> Disable(int warehouse, IEnumerable<string> cells, string celltag);

        /// <summary>
        /// 启用库位
        /// </summary>
        /// <param name="warehouse">仓库</param>
        /// <param name="cells">库位码集合</param>
        /// <returns></returns>
        Task<(IEnumerable<bool?> States, Failure Failure)> Enable(int warehouse, IEnumerable<string> cells);

        /// <summary>
        /// 申请出库
        /// </summary>
        /// <param name="task">出库指令</param>
        /// <returns></returns>
        Task<(int Id, Failure Failure)> ApplyOut(Task task);

        Task<(int Id, Failure Failure)> PalletOut(Task task);

        /// <summary>
        /// AGV 申请出库
        /// </summary>
        /// <param name="requestNo">申请单号</param>
        /// <param name="code">AGV 站位码</param>
        /// <param name="batch">批次属性</param>
        /// <param name="qty">申请数量</param>
        /// <param name="slTarget">槽道口</param>
        /// <returns></returns>
        Task<(string resultCode, Failure Failure)> AgvApplyOut(string requestNo, string code, Batch batch,
            string qty, string slTarget, string postUser);

        /// <summary>
        /// 手动重传HiWMS
        /// </summary>
        /// <param name="id">任务号</param>
        /// <returns></returns>
        Task<(string Message, Failure Failure)> ReuploadHiWMS(int id);

        /// <summary>
        /// 紧急控制站操作
        /// </summary>
        /// <param name="stationCode">站台编号</param>
        /// <param name="stationModel">站台模式</param>
        /// <param name="operator">操作人</param>
        /// <returns></returns>
        Task<Failure> Emergency(string stationCode, string stationModel, int @operator);

        Task<(string Message, Failure Failure)> SetRollTaskByLocalComplete(int id, int @operator);

        Task<(int Id, Failure Failure)> RecompleteForNoAgv(Task task);

        Task<(int Id, Failure Failure)> RecompleteForNoHiwms(Task task);

        Task<Failure> CallDelete(int id);

        Task<Failure> SetPriority(Task task);

        Task<Failure> CancelAgvApplyOut(string requestNo, string postUser);

        Task<Failure> AutoPalletOut();
    }
}
