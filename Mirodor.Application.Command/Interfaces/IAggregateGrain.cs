using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Wcs.Commands;
using Orleans;
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// 库存聚合的 Orleans Grain 接口：覆盖入库 / 出库 / 盘点 / 组合 / 扫描入库 / 任务调度等
    /// 基础库存与任务域的核心操作。
    /// Single grain for stock, task and WCS commands; WcsService reaches it with Guid.Empty as key.
    /// Callers in this layer treat a null Failure as success and any other value as an
    /// interruption.
    /// </summary>
    public interface IAggregateGrain : IGrainWithGuidKey
    {
        /// <summary>
        /// These stock members repeat IStockGrain's signatures one for one, so a change to either
        /// belongs in both.
        /// </summary>
        /// <remarks>入库</remarks>
        Task<Failure> Inbound(InboundCommand command);

        /// <summary>出库</summary>
        Task<Failure> Outbound(OutboundCommand command);
        Task<Failure> Update(UpdateCommand command);
        Task<Failure> Combine(CombineCommand command);
        Task<Failure> Inventory(InventoryCommand command);
        Task<(string RequestId, Failure failure)> ScanInbound(ScanInboundCommand command);

        Task<Failure> PalletIn(PalletInCommand command);
        Task<(string RequestId, Failure failure)> PreScanInbound(PreScanInboundCommand command);

        Task<Failure> RecordInterface(InterfaceRecordCommand command);

        Task<Failure> SetRollResult(SetRollResultCommand command);

        /// <summary>PreSetQcStatusCommand</summary>
        Task<(int ApplyOutID, Failure failure)> PreSetQcStatus(PreSetQcStatusCommand command);

        Task<Failure> ChangeStorageProperty(ChangeStoragePropertyCommand command);

        /// <summary>BatchReFeedbackCommand</summary>
        Task<Failure> BatchReFeedback(BatchReFeedbackCommand command);

        /// <summary>InfeedCommand</summary>
        Task<(int Id, Failure Failure)> Infeed(InfeedCommand command);

        /// <summary>OutFeedCommand</summary>
        Task<(int Id, Failure Failure)> Outfeed(OutfeedCommand command);

        /// <summary>TransferCommand</summary>
        Task<(int Id, Failure Failure)> Transfer(TransferCommand command);

        /// <summary>BypassCommand</summary>
        Task<(int Id, Failure Failure)> Bypass(BypassCommand command);

        /// <summary>执行任务</summary>
        Task<Failure> Execute(ExecuteCommand command);

        /// <summary>取消任务</summary>
        Task<Failure> Cancel(CancelCommand command);

        /// <summary>完成任务</summary>
        Task<Failure> Complete(CompleteCommand command);

        /// <summary>阻塞任务</summary>
        Task<Failure> Block(BlockCommand command);

        /// <summary>ApplyOutCommand</summary>
        Task<(int Id, Failure Failure)> ApplyOut(ApplyOutCommand command);

        /// <summary>PalletOutCommand</summary>
        Task<(int Id, Failure Failure)> PalletOut(PalletOutCommand command);

        Task<(string TransportOrder, Failure failure)> PreApplyOut(PreApplyOutCommand command);

        Task<Failure> ReuploadHiWMS(ReuploadTaskCommand command);

        Task<Failure> SetRollTask(SetRollTaskCommand command);

        /// <summary>
        /// WcsService calls this to mark a task failed after a rejected output sync.
        /// </summary>
        Task<Failure> SetTaskState(SetTaskStateCommand command);

        Task<Failure> CallDelete(CallDeleteCommand command);

        /// <summary>PriorityCommand</summary>
        Task<Failure> SetPriority(SetPriorityCommand command);

        Task<Failure> CancelAgvApplyOut(CancelAgvApplyOutCommand command);

        /// <summary>自动出库</summary>
        Task<Failure> AutoPalletOut(AutoPalletOutCommand command);

        /// <summary>
        /// Returns the command's fallback alongside the failure; WcsService feeds each non-null
        /// fallback back into this same method.
        /// </summary>
        Task<(AcceptInputCommand, Failure failure)> AcceptInput(AcceptInputCommand command);

        /// <summary>SyncOutputCommand</summary>
        Task<Failure> SyncOutput(SyncOutputCommand command);

        /// <summary>SyncStationCommand</summary>
        Task<Failure> SyncStation(SyncStationCommand command);
    }
}
