using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain.Stock.Commands;
using Orleans;
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// 库存的 Orleans Grain 接口：入库 / 出库 / 盘点 / 组合 / 扫描入库等库存操作。
    /// Grain form of the stock commands. Its signatures match the stock members of IAggregateGrain
    /// and should change with them. Tuple results carry a value beside the Failure.
    /// </summary>
    public interface IStockGrain : IGrainWithGuidKey
    {
        /// <summary>入库</summary>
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
        Task<(int ApplyOutID, Failure failure)> PreSetQcStatus(PreSetQcStatusCommand command);
        Task<Failure> ChangeStorageProperty(ChangeStoragePropertyCommand command);
        Task<Failure> BatchReFeedback(BatchReFeedbackCommand command);
    }
}
