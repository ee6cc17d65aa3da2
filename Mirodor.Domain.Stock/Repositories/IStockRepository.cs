using Mirodor.Domain.Stock.Models;

namespace Mirodor.Domain.Stock.Repositories
{
    /// <summary>
    /// 库存仓储：托盘库存（T_STORAGE_MAIN / T_STORAGE_LIST）、库存记录（T_RECORD_MAIN / T_RECORD_LIST）、
    /// 接口记录（T_INTERFACE_RECORD）与错误反馈（T_ERROR_FEEDBACK）。
    /// A location is a T_WH_CELL id: a storage cell or a station. Stock that is only registered
    /// (apply-in) has no location yet.
    /// </summary>
    public interface IStockRepository
    {
        /// <summary>
        /// 托盘是否有库存
        /// </summary>
        Task<bool> HasStorage(string barcode);

        /// <summary>
        /// 托盘所在位置；无库存或未落位时为空
        /// </summary>
        Task<int?> GetCell(string barcode);

        /// <summary>
        /// 位置上的托盘条码；空位为空
        /// </summary>
        Task<string> GetBarcode(int cell);

        /// <summary>
        /// 托盘规格
        /// </summary>
        Task<int?> GetSpec(string barcode);

        /// <summary>
        /// 托盘的物料（首条明细）
        /// </summary>
        Task<int?> GetMaterial(string barcode);

        /// <summary>
        /// 位置上托盘的明细数
        /// </summary>
        Task<int> GetLinesNum(int cell);

        /// <summary>
        /// 托盘的库存明细
        /// </summary>
        Task<IEnumerable<StockLine>> GetLines(string barcode);

        /// <summary>
        /// 位置是否为立体库储位（T_WH_CELL.CELL_TYPE = Cell）
        /// </summary>
        Task<bool> IsStorageCell(int cell);

        /// <summary>
        /// 物料代码对应的物料
        /// </summary>
        Task<int?> GetMaterialByCode(string code);

        /// <summary>
        /// 建立托盘库存；已登记未落位的库存改为这些明细
        /// </summary>
        Task CreateStorage(string barcode, int? cell, bool? full, int? applyInArea, string requestNo, string tag, IEnumerable<StockLine> lines);

        /// <summary>
        /// 追加明细
        /// </summary>
        Task AddLines(string barcode, IEnumerable<StockLine> lines);

        /// <summary>
        /// 以明细覆盖托盘库存
        /// </summary>
        Task ReplaceLines(string barcode, IEnumerable<StockLine> lines);

        /// <summary>
        /// 设置明细数量；盘点时间为空时不变
        /// </summary>
        Task SetQuantity(int line, decimal quantity, DateTime? inventoryTime = null);

        /// <summary>
        /// 删除明细
        /// </summary>
        Task DeleteLine(int line);

        /// <summary>
        /// 托盘移位；spec、full 为空时不变
        /// </summary>
        Task MoveStorage(string barcode, int? cell, int? spec = null, bool? full = null);

        /// <summary>
        /// 删除托盘库存
        /// </summary>
        Task DeleteStorage(string barcode);

        /// <summary>
        /// 库存记录：每托盘每次移动一条，带其明细
        /// </summary>
        Task Record(string transaction, string barcode, int? original, int? destination, int @operator, string tag, DateTime beginTime, DateTime endTime, IEnumerable<StockLine> lines);

        /// <summary>
        /// 挑选出库储位：出库目标所在库房中存放该物料、未锁定、未禁用且无任务的储位，先入先出
        /// </summary>
        Task<int?> ChooseStorageCell(int destination, int goodsid, bool bEnable, string materialType, string workOrderNo, string qualityState, string productDate);

        /// <summary>
        /// 按条件冻结或解冻明细，返回涉及的托盘数
        /// </summary>
        Task<int> SetEnabled(bool enable, int? goods, string batch, DateTime? mfgFrom, DateTime? mfgTo, DateTime? inboundFrom, DateTime? inboundTo, string barcode, string supplier, string[] barcodes);

        /// <summary>
        /// 按批次设置质检状态，返回明细数
        /// </summary>
        Task<int> SetQualityState(string batch, string qualityState, string remark);

        /// <summary>
        /// 接口记录
        /// </summary>
        Task AddInterfaceRecord(string direction, string method, string barcode, DateTime startTime, DateTime endTime, string paramIn, string paramOut, string result, DateTime createTime, string requestNo);

        /// <summary>
        /// 删除创建时间早于 before 的接口记录，返回条数
        /// </summary>
        Task<int> ClearInterfaceRecords(DateTime before);

        /// <summary>
        /// 记录失败的反馈，留待重发
        /// </summary>
        Task AddErrorFeedback(string method, string requestNo, string barcode, string paramIn, string paramOut, DateTime startTime);

        /// <summary>
        /// 申请单托盘是否有待重发的反馈
        /// </summary>
        Task<bool> HasErrorFeedback(string method, string requestNo, string barcode);

        /// <summary>
        /// 错误反馈：接口、申请编号、条码、入参、结果；不存在时为空
        /// </summary>
        Task<(string Method, string RequestNo, string Barcode, string ParamIn, string Result)?> GetErrorFeedback(int id);

        /// <summary>
        /// 记录一次重发的结果
        /// </summary>
        Task UpdateErrorFeedback(int id, bool success, string paramOut, DateTime endTime);
    }
}
