/*
 * Contract for stock operations: inbound, outbound, update, combine, inventory, pallet and AGV
 * entries, quality-check results, storage property changes and batch re-feedback. Most members
 * return only a Failure; the scan, apply and AGV entries also return a string.
 */
using Mirodor.Domain.Stock;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Interfaces
{
    public interface IStockService
    {
        /// <summary>
        /// full and destination are nullable, so callers may leave either unset; the same pair
        /// recurs on Combine, ScanInbound, PalletIn and ApplyIn.
        /// </summary>
        Task<ViewModels.Failure> Inbound(ViewModels.Stock stock, bool? full, int? destination);
        Task<ViewModels.Failure> Outbound(ViewModels.Stock stock);
        Task<ViewModels.Failure> Update(ViewModels.Stock stock);
        Task<ViewModels.Failure> Combine(ViewModels.Stock stock, bool? full, int? destination);
        Task<ViewModels.Failure> Inventory(ViewModels.Stock stock);
        Task<(string, ViewModels.Failure)> ScanInbound(ViewModels.Stock stock, bool? full, int? destination);
        Task<ViewModels.Failure> PalletIn(ViewModels.Stock stock, bool? full, int? destination);
        Task<(string, ViewModels.Failure)> AgvApplyIn(string requestNo, string barcode, string postUser, string targetNo, IEnumerable<ViewModels.Batch> batchs);//库内作业
        Task<ViewModels.Failure> SetRollResult(string batchNo, string code, string message, int @operator);//单据质检接口
        Task<(string, ViewModels.Failure)> ApplyIn(ViewModels.Stock stock, bool? full, int? destination);
        /// <summary>
        /// Takes many optional filters: code, batch, manufacture and inbound date ranges, barcode,
        /// supplier and a barcode list. Returns an int with a Failure.
        /// </summary>
        Task<(int, ViewModels.Failure)> SetQcStatus(int @operator, string operation, int? code, string batch, DateTime? mfgFrom, DateTime? mfgTo, DateTime? inboundTimeFrom, DateTime? inboundTimeTo, string barcode, string supplier, string[] barcodes);
        Task<ViewModels.Failure> ChangeStorageProperty(string requestNo, ViewModels.Batch batch, string freezenStatus);
        Task<ViewModels.Failure> BatchReFeedback(int[] id);
    }
}
