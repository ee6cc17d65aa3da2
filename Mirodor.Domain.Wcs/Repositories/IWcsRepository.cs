using Mirodor.Domain.Wcs.Models;

namespace Mirodor.Domain.Wcs.Repositories
{
    /// <summary>
    /// The tables the WCS and this program share: requests (T_IO_REQUEST), control orders
    /// (T_IO_CONTROL, shown by V_IO_CONTROL) and station states (T_IO_STATION).
    /// </summary>
    public interface IWcsRepository
    {
        /// <summary>
        /// 待处理的申请
        /// </summary>
        Task<IEnumerable<InputModel>> GetInputs();
        /// <summary>
        /// 记录申请的处理结果
        /// </summary>
        Task LogInput(int id, string errorMessage, string para02);
        /// <summary>
        /// 状态变化未同步的指令
        /// </summary>
        Task<IEnumerable<OutputModel>> GetUnsyncedOutputs();
        /// <summary>
        /// 标记指令状态已同步，a final state also ends the order
        /// </summary>
        Task SyncOutput(int id, int state, bool final);
        /// <summary>
        /// 状态变化未同步的站台
        /// </summary>
        Task<IEnumerable<StationModel>> GetUnsyncedStations();
        /// <summary>
        /// 标记站台状态已同步
        /// </summary>
        Task SyncStation(int id, bool isfull);
        /// <summary>
        /// 新建指令
        /// </summary>
        Task<int> CreateOutput(int task, string warehouse, int function, string direction, int priority, string barcode, string original, string destination, string endWarehouse, DateTime timestamp, int @operator);
        /// <summary>
        /// 删除任务的指令
        /// </summary>
        Task<int> DeleteOutput(int task);
        /// <summary>
        /// 设置任务的指令状态
        /// </summary>
        Task<int> SetOutputStatus(int task, int status);
        /// <summary>
        /// 设置任务的指令优先级
        /// </summary>
        Task<int> SetPriority(int task, int priority);
    }
}
